/*
 * Copies values held on a CustomObject into its named properties, one database column at a time,
 * and hands out its child-table rows. UpdateFromColumn looks the column up in the inherited
 * column-to-field map and writes the object's matching getter value to every field key listed for
 * that column. The base class's Synchronize runs it across every mapped column and logs each
 * column it reports as unhandled. GetChildTable builds the "fields" table from clones of the
 * object's field collection and serves other names from the inherited ChildTables dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Newtonsoft.Json;
using Shared.Models.CoreModel;
using Shared.Models.Model;

namespace Shared.Data.Repository.Service.Resolvers.Model
{
    /// <summary>
    /// Resolver for CustomObject instances; passing any other model type to UpdateFromColumn raises
    /// InvalidCastException.
    /// </summary>
    public class CustomObjectResolver : PropertyResolver
    {
        /// <summary>
        /// Column names matched by UpdateFromColumn's switch. Each constant's text equals its name,
        /// except the ZPROPERTY_nn ones, which drop the underscore and the leading zero:
        /// ZPROPERTY_01 holds "ZPROPERTY1".
        /// </summary>
        private const string ZISINLIST = "ZISINLIST";
        private const string ZISTOMBSTONED = "ZISTOMBSTONED";
        private const string ZVERSION = "ZVERSION";
        private const string ZSOURCE = "ZSOURCE";
        private const string ZIDENTIFIER = "ZIDENTIFIER";
        private const string ZPROPERTY_01 = "ZPROPERTY1";
        private const string ZPROPERTY_02 = "ZPROPERTY2";
        private const string ZPROPERTY_03 = "ZPROPERTY3";
        private const string ZPROPERTY_04 = "ZPROPERTY4";
        private const string ZPROPERTY_05 = "ZPROPERTY5";
        private const string ZPROPERTY_06 = "ZPROPERTY6";
        private const string ZPROPERTY_07 = "ZPROPERTY7";
        private const string ZPROPERTY_08 = "ZPROPERTY8";
        private const string ZPROPERTY_09 = "ZPROPERTY9";
        private const string ZPROPERTY_10 = "ZPROPERTY10";
        private const string ZSORTNUMBER = "ZSORTNUMBER";
        private const string ZSORTSTRING = "ZSORTSTRING";
        private const string ZRECORDTYPEID = "ZRECORDTYPEID";
        private const string ZREMOTEID = "ZREMOTEID";
        private const string ZSECTIONNAME = "ZSECTIONNAME";
        private const string ZSYNCERRORMESSAGE = "ZSYNCERRORMESSAGE";
        private const string ZSYNCERRORCODE = "ZSYNCERRORCODE";
        private const string ZSYNCERRORFIELDS = "ZSYNCERRORFIELDS";
        private const string ZSYNCSTATUS = "ZSYNCSTATUS";
        private const string ZTYPE = "ZTYPE";
        private const string ZVISITEDAT = "ZVISITEDAT";
        public CustomObjectResolver(
            ImmutableList<string> childTableNames,
            ImmutableDictionary<string, List<string>> columnFieldMap,
            ImmutableDictionary<string, List<string>> searchFields,
            IVelririxLogger logger) : base(childTableNames, columnFieldMap, searchFields, logger)
        {
        }

        public override List<ModelField> GetColumnProperties(AbstractModelObject amo)
        {
            throw new NotImplementedException();
        }

        public override List<ModelField> GetFieldProperties(AbstractModelObject amo)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Returns a table only for objects that are AbstractContact.
        /// </summary>
        public override List<IRecordInChildTable> GetChildTable(string childTableName, AbstractModelObject amo)
        {
            // An unknown table name, or an object that is not an AbstractContact, yields null
            // here. The base implementation instead throws ArgumentException for an unknown name,
            // so callers of this override must handle a null result.
            if (!ChildTableNames.Contains(childTableName)
                || !(amo is AbstractContact))
            {
                return null;
            }

            // Only "fields" is built from the object itself. The comparison is ordinal and
            // case-sensitive, so "Fields" falls through to the dictionary lookup below.
            if (!childTableName.Equals("fields"))
            {
                // Returns the list stored in ChildTables as it is, not clones, so every caller
                // shares that list. The key must be present, or the indexer throws
                // KeyNotFoundException.
                return ChildTables[childTableName];
            }
            
            // Adds one clone per entry of amo.FieldCollection, in the collection's enumeration
            // order. An empty collection gives an empty list rather than null.
            List<IRecordInChildTable> results =  new List<IRecordInChildTable>();
            foreach (KeyValuePair<string, ModelProperty> pair in amo.FieldCollection)
            {
                results.Add(pair.Value.Clone<IRecordInChildTable>());
            }

            return results;
            
        }

        /// <summary>
        /// Writes the value for one column onto the object's properties. Returns false when the
        /// column is not a key of ColumnFieldMap, or when it is mapped but matches no case below.
        /// Returns true otherwise, including for the cases that write nothing.
        /// </summary>
        public override bool UpdateFromColumn(AbstractModelObject amo, string columnName)
        {
            // A wrong model type raises an exception instead of returning false, so Synchronize
            // stops at the first column rather than logging each one.
            if (!(amo is CustomObject customObject))
            {
                throw new InvalidCastException($"{amo.GetType()}: Not a Contact, but it has to be!");
            }

            // Map membership is checked first, so a column that has a case below but is absent
            // from the map still returns false and writes nothing.
            if (!ColumnFieldMap.ContainsKey(columnName))
            {
                return false;
            }

            // Stays true for every listed case; only the default case clears it.
            bool success = true;

            switch (columnName)
            {
                // Each case fans one getter value out to every field key mapped to the column. For
                // example, with ZIDENTIFIER mapped to ["id", "recordId"], both properties receive
                // GetRecordId(). Keys are not screened for blank names here, unlike in the
                // Organization, Profile and UserRole resolvers.
                case ZIDENTIFIER:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.GetRecordId());
                    }

                    break;
                }

                case ZISTOMBSTONED:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.IsTombstoned());
                    }

                    break;
                }
                case ZREMOTEID:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.GetRemoteId());
                    }

                    break;
                }
                case ZSECTIONNAME:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.GetSectionName());
                    }

                    break;
                }
                case ZSOURCE:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.GetSourceId());
                    }

                    break;
                }
                case ZSYNCERRORCODE:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.GetSyncErrorCode());
                    }

                    break;
                }
                case ZSYNCERRORFIELDS:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        // The sync error fields are stored as compact JSON text, not as a
                        // collection. For a list holding the strings A and B, the property becomes
                        // ["A","B"] with no whitespace.
                        customObject.SetProperty(key, JsonConvert.SerializeObject(customObject.GetSyncErrorFields(), Formatting.None));
                    }

                    break;
                }
                case ZSYNCERRORMESSAGE:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.GetSyncErrorMessage());
                    }

                    break;
                }
                case ZSYNCSTATUS:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.GetRecordSyncStatus());
                    }

                    break;
                }
                case ZTYPE:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        // The type value is read through GetSalesforceType and stored under each
                        // mapped key, like the other cases.
                        customObject.SetProperty(key, customObject.GetSalesforceType());
                    }

                    break;
                }
                case ZVERSION:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.GetVersion());
                    }

                    break;
                }
                case ZVISITEDAT:
                {
                    foreach (string key in ColumnFieldMap[columnName])
                    {
                        customObject.SetProperty(key, customObject.GetVisitedAt());
                    }

                    break;
                }
                // These columns are accepted without writing anything. The method returns true, so
                // Synchronize logs no error for them.
                case ZISINLIST:
                    break;

                case ZPROPERTY_01:
                    break;

                case ZPROPERTY_02:
                    break;

                case ZPROPERTY_03:
                    break;

                case ZPROPERTY_04:
                    break;

                case ZPROPERTY_05:
                    break;

                case ZPROPERTY_06:
                    break;

                case ZPROPERTY_07:
                    break;

                case ZPROPERTY_08:
                    break;

                case ZPROPERTY_09:
                    break;

                case ZPROPERTY_10:
                    break;

                // A mapped column with no case ends here. The false result makes Synchronize log
                // the column name.
                default:
                    success = false;
                    break;
            }

            return success;
        }
    }
}
