/*
 * Maps an Opportunity model onto database columns and onto JSON-serialized field records, and
 * copies column values back onto named properties. The column names are the keys of the
 * ColumnFieldMap handed to the base PropertyResolver. Each key lists the field names that mirror
 * that column, and an empty entry means no field. GetColumnProperties and GetFieldProperties both
 * build ModelField lists tagged with the opportunity's record id and serialize values with
 * Newtonsoft.Json. GetColumnValue reads a column's value from the model, and UpdateFromColumn
 * copies that same value into the mapped fields through SetProperty, so the two switches and the
 * constants must stay in step.
 */
using Newtonsoft.Json;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Shared.Data.Repository.Service.Resolvers.Model
{
    public class OpportunityResolver : PropertyResolver
    {
        #region Strings

        /**
         * Column & Field names
         * */
        private const string ZAMOUNT = "ZAMOUNT";
        /// <summary>
        /// Each constant is a case label in both switches below and is expected as a key of
        /// ColumnFieldMap; the strings must match the map's keys exactly, because switch matching
        /// is ordinal and case-sensitive.
        /// </summary>
        private const string ZCLOSEDATE = "ZCLOSEDATE";
        private const string ZCOMPANY = "ZCOMPANY";
        private const string ZEXPECTEDREVENUE = "ZEXPECTEDREVENUE";
        private const string ZFORECASTCATEGORY = "ZFORECASTCATEGORY";
        private const string ZIDENTIFIER = "ZIDENTIFIER";
        private const string ZISCLOSED = "ZISCLOSED";
        private const string ZISINLIST1 = "ZISINLIST1";
        private const string ZISINLIST2 = "ZISINLIST2";
        private const string ZISINLIST3 = "ZISINLIST3";
        private const string ZISINLIST4 = "ZISINLIST4";
        private const string ZISINLIST5 = "ZISINLIST5";
        private const string ZISINLIST6 = "ZISINLIST6";
        private const string ZISINLIST7 = "ZISINLIST7";
        private const string ZISINLIST8 = "ZISINLIST8";
        private const string ZISINLIST9 = "ZISINLIST9";
        private const string ZISINLIST10 = "ZISINLIST10";
        private const string ZISTOMBSTONED = "ZISTOMBSTONED";
        private const string ZISWON = "ZISWON";
        private const string ZLEADSOURCE = "ZLEADSOURCE";
        private const string ZLOCALMODIFIEDDATE = "ZLOCALMODIFIEDDATE";
        private const string ZNAME = "ZNAME";
        private const string ZNEXTSTEP = "ZNEXTSTEP";
        private const string ZOPPORTUNITYDESCRIPTION = "ZOPPORTUNITYDESCRIPTION";
        private const string ZPROBABILITY = "ZPROBABILITY";
        private const string ZQUANTITY = "ZQUANTITY";
        private const string ZRECORDTYPEID = "ZRECORDTYPEID";
        private const string ZSOURCE = "ZSOURCE";
        private const string ZSTAGENAME = "ZSTAGENAME";
        private const string ZTYPE = "ZTYPE";
        private const string ZVERSION = "ZVERSION";
        #endregion

        /// <summary>
        /// All four arguments go straight to the base; this class only reads ColumnFieldMap.
        /// </summary>
        public OpportunityResolver(ImmutableList<string> childTableNames, ImmutableDictionary<string, List<string>> ColumnFieldMap, ImmutableDictionary<string, List<string>> searchFields, IVelririxLogger logger)
            : base(childTableNames, ColumnFieldMap, searchFields, logger)
        {
        }

        /// <summary>
        /// Returns a list of fields that effectively just map the columns onto a set of fields.
        /// </summary>
        /// <param name="amo"></param>
        /// <returns></returns>
        public override List<ModelField> GetColumnProperties(AbstractModelObject amo)
        {
            // An object of any other model type fails the as-cast and is rejected before any field
            // is built.
            Opportunity oppty = amo as Opportunity;
            if (oppty == null)
            {
                throw new InvalidCastException(string.Format("{0}: Not a Opportunity, but it has to be!", amo.GetType()));
            }

            // First pass: one record per column key, named after the column itself. For example, a
            // map {"ZNAME": ["Name"]} with Name "Acme" gives ("ZNAME", "\"Acme\"") here and
            // ("Name", "\"Acme\"") in the second pass. GetColumnValue throws for any key that has
            // no case, so every map key needs a matching constant or this whole call fails.
            List<ModelField> ret = ColumnFieldMap.Keys
                .Select(columnName => new ModelField(oppty.GetRecordId(), 0, columnName, JsonConvert.SerializeObject(
                    GetColumnValue(amo, columnName), Formatting.None)))
                .ToList();

            // Second pass: adds a copy named after the first listed field of each column only; the
            // later entries of a list get no record here. First() throws InvalidOperationException
            // if a column's list is empty, and GetColumnValue is evaluated again for each added
            // record.
            foreach (string f in ColumnFieldMap.Keys)
            {
                // Null and whitespace-only first entries are skipped here, so a column mapped to
                // ["", "X"] contributes only its column-named record.
                if (!string.IsNullOrWhiteSpace(ColumnFieldMap[f].First()))
                {
                    ret.Add(new ModelField(oppty.GetRecordId(), 0, ColumnFieldMap[f].First(), JsonConvert.SerializeObject(
                    GetColumnValue(amo, f), Formatting.None)));
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns a list of fields that are NOT represented as columns in the database table.
        /// </summary>
        /// <param name="amo"></param>
        /// <returns></returns>
        public override List<ModelField> GetFieldProperties(AbstractModelObject amo)
        {
            // Collects the properties held in FieldCollection and writes each one as a whole
            // serialized ModelProperty object, not only its value.
            Opportunity oppty = amo as Opportunity;
            if (oppty == null)
            {
                throw new InvalidCastException(string.Format("{0}: Not a Opportunity, but it has to be!", amo.GetType()));
            }
            List<ModelField> ret = new List<ModelField>();

            if (oppty.FieldCollection.Keys.Any())
            {
                foreach (KeyValuePair<string, ModelProperty> kvPair in oppty.FieldCollection)
                {
                    // Properties with a blank key are dropped entirely.
                    if (string.IsNullOrWhiteSpace(kvPair.Key)) continue;
                    // The key is checked against column names, meaning the map's keys, not against
                    // field names. A key that is not a column is written once, under the
                    // property's own GetKey().
                    if (!ColumnFieldMap.ContainsKey(kvPair.Key))
                    {
                        ret.Add(new ModelField(oppty.GetRecordId(), 0, kvPair.Value.GetKey(), JsonConvert.SerializeObject(kvPair.Value, Formatting.None)));
                        continue;
                    }

                    // We have to populate at least the first field/column pair.
                    if (ColumnFieldMap[kvPair.Key].First().Equals(kvPair.Key))
                    {
                        ret.Add(new ModelField(oppty.GetRecordId(), 0, kvPair.Value.GetKey(), JsonConvert.SerializeObject(kvPair.Value, Formatting.None)));
                    }
                    // But if there's more, save those too.
                    if (1 < ColumnFieldMap[kvPair.Key].Count)
                    {
                        // Every later listed name gets its own copy of the same serialized
                        // property, named by the map entry rather than by GetKey(). A list with a
                        // single entry adds nothing here.
                        foreach (string f in ColumnFieldMap[kvPair.Key].Skip(1))
                        {
                            ret.Add(new ModelField(oppty.GetRecordId(), 0, f, JsonConvert.SerializeObject(kvPair.Value, Formatting.None)));
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Pushes one column's current model value into every field mapped to it, and returns
        /// whether the column had a case. A name that is not a key of the map throws
        /// ArgumentOutOfRangeException. A key with no case returns false and sets nothing.
        /// </summary>
        public override bool UpdateFromColumn(AbstractModelObject amo, string columnName)
        {
            Opportunity oppty = amo as Opportunity;
            if (oppty == null)
            {
                throw new InvalidCastException(string.Format("UpdateFromColumn(): {0}: Not a Contact, but it has to be!", amo.GetType()));
            }
            if (!ColumnFieldMap.Keys.Contains(columnName))
            {
                throw new ArgumentOutOfRangeException("UpdateFromColumn(): Column name " + columnName + " not found.");
            }

            // This stays true for every matched case, even when all of the column's field names
            // are empty and no SetProperty call is made.
            bool isColumnProperty = true;
           
            switch (columnName)
            {
                case ZAMOUNT:
                    // The filter removes only exact "" entries, so whitespace-only names still
                    // reach SetProperty; this differs from GetColumnProperties. For example,
                    // ["Amount", "Amount2"] sets both fields to the same Amount.
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.Amount);
                    }
                    break;

                case ZCLOSEDATE:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.CloseDate);
                    }
                    break;

                case ZCOMPANY:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.CompanyRecordId);
                    }
                    break;

                case ZEXPECTEDREVENUE:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.ExpectedRevenue);
                    }
                    break;

                case ZFORECASTCATEGORY:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.ForecastCategory);
                    }
                    break;

                // The record id is written back as an ordinary property value, with the same value
                // that GetColumnValue returns for this column.
                case ZIDENTIFIER:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetRecordId());
                    }
                    break;

                case ZISCLOSED:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.IsClosed);
                    }
                    break;

                // ZISINLIST1 to ZISINLIST10 each read GetIsInList with the number from their own
                // name, from 1 through 10.
                case ZISINLIST1:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(1));
                    }
                    break;

                case ZISINLIST2:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(2));
                    }
                    break;

                case ZISINLIST3:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(3));
                    }
                    break;

                case ZISINLIST4:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(4));
                    }
                    break;

                case ZISINLIST5:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(5));
                    }
                    break;

                case ZISINLIST6:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(6));
                    }
                    break;

                case ZISINLIST7:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(7));
                    }
                    break;

                case ZISINLIST8:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(8));
                    }
                    break;

                case ZISINLIST9:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(9));
                    }
                    break;

                case ZISINLIST10:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetIsInList(10));
                    }
                    break;

                // IsTombstoned and the other getter calls are evaluated again for each field name,
                // not cached once per column.
                case ZISTOMBSTONED:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.IsTombstoned());
                    }
                    break;

                case ZISWON:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.IsWon);
                    }
                    break;

                case ZLEADSOURCE:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.LeadSource);
                    }
                    break;

                // The local-modified column is backed by the model's _DeviceLastModifiedDate
                // member, not by a property with a matching name.
                case ZLOCALMODIFIEDDATE:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty._DeviceLastModifiedDate);
                    }
                    break;

                case ZNAME:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.Name);
                    }
                    break;

                case ZNEXTSTEP:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.NextStep);
                    }
                    break;

                case ZOPPORTUNITYDESCRIPTION:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.Description);
                    }
                    break;

                case ZPROBABILITY:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.Probability);
                    }
                    break;

                case ZQUANTITY:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.Quantity);
                    }
                    break;

                case ZRECORDTYPEID:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetRecordTypeId());
                    }
                    break;

                case ZSOURCE:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetSourceId());
                    }
                    break;

                case ZSTAGENAME:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.StageName);
                    }
                    break;

                case ZTYPE:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.OpportunityType);
                    }
                    break;

                case ZVERSION:
                    foreach (string f in ColumnFieldMap[columnName].Where(x => !"".Equals(x)))
                    {
                        oppty.SetProperty(f, oppty.GetVersion());
                    }
                    break;

                // Reached only for a map key that has no constant here; the model is left
                // unchanged.
                default:
                    isColumnProperty = false;
                    break;
            }

            return isColumnProperty;
        }

        /// <summary>
        /// Supplies the column values for GetColumnProperties. Each case must return the same
        /// member that the matching UpdateFromColumn case writes, or the column records and field
        /// records would disagree. Value types come back boxed and are serialized by the caller.
        /// </summary>
        private object GetColumnValue(AbstractModelObject amo, string columnName)
        {
            Opportunity oppty = amo as Opportunity;
            if (null == oppty)
            {
                throw new InvalidCastException(string.Format("GetColumnValue(): {0}: Not a Contact, but it has to be!", amo.GetType()));
            }
            // A name missing from the map throws ArgumentException before the switch. A mapped
            // name with no case reaches the default below and throws ArgumentOutOfRangeException
            // instead.
            if (!ColumnFieldMap.Keys.Contains(columnName))
            {
                throw new ArgumentException("GetColumnValue(): Column name " + columnName + " not found.");
            }

            switch (columnName)
            {
                case ZAMOUNT:
                    return oppty.Amount;

                case ZCLOSEDATE:
                    return oppty.CloseDate;

                case ZCOMPANY:
                    return oppty.CompanyRecordId;

                case ZEXPECTEDREVENUE:
                    return oppty.ExpectedRevenue;

                case ZFORECASTCATEGORY:
                    return oppty.ForecastCategory;

                case ZIDENTIFIER:
                    return oppty.GetRecordId();

                case ZISCLOSED:
                    return oppty.IsClosed;

                // The list columns pass their own number, 1 to 10, to GetIsInList.
                case ZISINLIST1:
                    return oppty.GetIsInList(1);

                case ZISINLIST2:
                    return oppty.GetIsInList(2);

                case ZISINLIST3:
                    return oppty.GetIsInList(3);

                case ZISINLIST4:
                    return oppty.GetIsInList(4);

                case ZISINLIST5:
                    return oppty.GetIsInList(5);

                case ZISINLIST6:
                    return oppty.GetIsInList(6);

                case ZISINLIST7:
                    return oppty.GetIsInList(7);

                case ZISINLIST8:
                    return oppty.GetIsInList(8);

                case ZISINLIST9:
                    return oppty.GetIsInList(9);

                case ZISINLIST10:
                    return oppty.GetIsInList(10);

                // Tombstoned state is read through a method call, like the record id, record type,
                // source and version cases.
                case ZISTOMBSTONED:
                    return oppty.IsTombstoned();

                case ZISWON:
                    return oppty.IsWon;

                case ZLEADSOURCE:
                    return oppty.LeadSource;

                case ZLOCALMODIFIEDDATE:
                    return oppty._DeviceLastModifiedDate;

                case ZNAME:
                    return oppty.Name;

                case ZNEXTSTEP:
                    return oppty.NextStep;

                case ZOPPORTUNITYDESCRIPTION:
                    return oppty.Description;

                case ZPROBABILITY:
                    return oppty.Probability;

                case ZQUANTITY:
                    return oppty.Quantity;

                case ZRECORDTYPEID:
                    return oppty.GetRecordTypeId();

                case ZSOURCE:
                    return oppty.GetSourceId();

                case ZSTAGENAME:
                    return oppty.StageName;

                case ZTYPE:
                    return oppty.OpportunityType;

                case ZVERSION:
                    return oppty.GetVersion();

                // Any ColumnFieldMap key without a case here makes GetColumnProperties throw for
                // every SalesforceUser.
                default:
                    throw new ArgumentOutOfRangeException("columnName", "GetColumnValue(): No case for " + columnName + "!");
            }
        }
    }
}
