/*
 * Base class for the model resolvers. It keeps the configuration each resolver is built with
 * (allowed child table names, the column-to-field-key map, the search fields and a logger) and
 * defines the contract the resolvers implement. Subclasses supply UpdateFromColumn, which writes
 * one column's value into the mapped properties, and Synchronize drives it over every key of
 * ColumnFieldMap. GetChildTable returns cloned rows from the object's field collection or from one
 * of five named child tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Shared.Contact;
using Shared.Data.Repository.Service.Resolvers.Interfaces;
using Shared.Models.CoreModel;
using Shared.Models.Model;

namespace Shared.Data.Repository.Service.Resolvers
{
    public abstract class PropertyResolver : IPropertyResolver
    {
        protected ImmutableList<string> ChildTableNames { get; }
        /// <summary>
        /// Keys are column names, and each value lists the property keys that receive that column's
        /// value. Synchronize visits exactly these keys.
        /// </summary>
        protected ImmutableDictionary<string, List<string>> ColumnFieldMap { get; }
        /// <summary>
        /// The only member with a setter. The constructor leaves it unassigned, and the base
        /// GetChildTable does not read it.
        /// </summary>
        protected ImmutableDictionary<string, List<IRecordInChildTable>> ChildTables { get; set; }
        protected ImmutableDictionary<string, List<string>> SearchFields { get; }
        protected IVelririxLogger Logger { get; }

        protected PropertyResolver(
            ImmutableList<string> childTableNames,
            ImmutableDictionary<string, List<string>> columnFieldMap,
            ImmutableDictionary<string, List<string>> searchFields,
            IVelririxLogger logger)
        {
            ChildTableNames = childTableNames;
            ColumnFieldMap = columnFieldMap;
            SearchFields = searchFields;
            Logger = logger;
        }

        public abstract List<ModelField> GetColumnProperties(AbstractModelObject amo);
        public abstract List<ModelField> GetFieldProperties(AbstractModelObject amo);
        /// <summary>
        /// Checks the name against ChildTableNames and throws ArgumentException when it is absent,
        /// then builds a new list of clones. A name that passes the check but is neither "fields"
        /// nor one of the five cases below returns an empty list.
        /// </summary>
        public virtual List<IRecordInChildTable> GetChildTable(string tableName, AbstractModelObject amo)
        {
            if (!ChildTableNames.Contains(tableName))
            {
                throw new ArgumentException($"GetChildTable({tableName}): Invalid child table name for {amo.GetType()}.");
            }
            List<IRecordInChildTable> results =  new List<IRecordInChildTable>();
            if ("fields".Equals(tableName))
            {
                foreach (KeyValuePair<string, ModelProperty> pair in amo.FieldCollection)
                {
                    results.Add(pair.Value.Clone<IRecordInChildTable>());
                }

                return results;
            }
            switch (tableName)
            {
                case "addresses":
                    // Each case pairs a table name with its element type for
                    // GetCopyOfChildTable<T>, then clones every returned row as
                    // IRecordInChildTable.
                    foreach (var addressDb in amo.GetCopyOfChildTable<Address>(tableName))
                    {
                        results.Add(addressDb.Clone<IRecordInChildTable>());
                    }
                    break;
                case "emails":
                    foreach (var addressDb in amo.GetCopyOfChildTable<Email>(tableName))
                    {
                        results.Add(addressDb.Clone<IRecordInChildTable>());
                    }
                    break;
                case "phones":
                    foreach (var addressDb in amo.GetCopyOfChildTable<Phone>(tableName))
                    {
                        results.Add(addressDb.Clone<IRecordInChildTable>());
                    }
                    break;
                case "relationships":
                    foreach (var addressDb in amo.GetCopyOfChildTable<ContactRelationship>(tableName))
                    {
                        results.Add(addressDb.Clone<IRecordInChildTable>());
                    }
                    break;
                case "roles":
                    foreach (var addressDb in amo.GetCopyOfChildTable<OpportunityRole>(tableName))
                    {
                        results.Add(addressDb.Clone<IRecordInChildTable>());
                    }
                    break;
            }

            return results;
        }

        public abstract bool UpdateFromColumn(AbstractModelObject amo, string columnName);

        /// <summary>
        /// Calls UpdateFromColumn once per mapped column, in the dictionary's enumeration order. A
        /// false result is logged and the loop continues. An exception, such as
        /// InvalidCastException for the wrong model type, leaves the loop and skips the remaining
        /// columns.
        /// </summary>
        public virtual void Synchronize(AbstractModelObject amo)
        {
            foreach (var columnName in ColumnFieldMap.Keys)
            {
                // With keys ZIDENTIFIER and ZFOO, and a subclass that has no ZFOO case,
                // ZIDENTIFIER is written and one error naming ZFOO is logged.
                if (!UpdateFromColumn(amo, columnName))
                {
                    Logger.Error("Synchronize() failed for column [" + columnName + "].", null, nameof(Synchronize));
                }
            }
        }
    }
}
