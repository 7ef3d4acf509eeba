/*
 * Resolves SalesforceUser models for the PropertyResolver base in one direction only, copying
 * column values onto named properties. The two listing overrides always throw
 * NotSupportedException, and their doc comments point to separate converters for storage.
 * UpdateFromColumn reads one column's value through the user's getters and stores it under every
 * non-blank field name that ColumnFieldMap lists for that column. An unmapped or unhandled column
 * returns false instead of throwing, which differs from OpportunityResolver.
 */
using Newtonsoft.Json;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Shared.Data.Repository.Service.Resolvers.Model
{
    public class SalesforceUserResolver : PropertyResolver
    {
        #region Strings
        /// <summary>
        /// Each constant is a case label in UpdateFromColumn. A map key whose text matches none of
        /// them ends at the default and returns false.
        /// </summary>
        private const string ZCOMPANYNAME = "ZCOMPANYNAME";
        private const string ZDEFAULTCURRENCYISOCODE = "ZDEFAULTCURRENCYISOCODE";
        private const string ZFIRSTNAME = "ZFIRSTNAME";
        private const string ZIDENTIFIER = "ZIDENTIFIER";
        private const string ZISACTIVE = "ZISACTIVE";
        private const string ZISCURRENTUSER = "ZISCURRENTUSER";
        private const string ZISTOMBSTONED = "ZISTOMBSTONED";
        private const string ZLANGUAGELOCALE = "ZLANGUAGELOCALE";
        private const string ZLASTNAME = "ZLASTNAME";
        private const string ZLOCALMODIFIEDDATE = "ZLOCALMODIFIEDDATE";
        private const string ZPHOTOURL = "ZPHOTOURL";
        private const string ZSECTIONNAME = "ZSECTIONNAME";
        private const string ZSORTKEY = "ZSORTKEY";
        private const string ZSOURCE = "ZSOURCE";
        private const string ZVISITEDAT = "ZVISITEDAT";
        #endregion

        /// <summary>
        /// All four arguments go straight to the base; this class only reads ColumnFieldMap.
        /// </summary>
        public SalesforceUserResolver(ImmutableList<string> childTableNames, ImmutableDictionary<string, List<string>> ColumnFieldMap, ImmutableDictionary<string, List<string>> searchFields, IVelririxLogger logger)
            : base(childTableNames, ColumnFieldMap, searchFields, logger)
        {
        }

        /// <summary>
        /// Not used by the repositories: users store their columns through VelririxSalesforceUserConverter.
        /// </summary>
        public override List<ModelField> GetColumnProperties(AbstractModelObject amo)
        {
            // Any caller that lists user columns through this resolver gets an exception, so such
            // paths must go elsewhere.
            throw new NotSupportedException("SalesforceUserResolver.GetColumnProperties: users store their columns through VelririxSalesforceUserConverter.");
        }

        /// <summary>
        /// Not used by the repositories: users store their fields through VelririxSalesforceUserFieldConverter.
        /// </summary>
        public override List<ModelField> GetFieldProperties(AbstractModelObject amo)
        {
            // Likewise, listing non-column fields is never served by this resolver.
            throw new NotSupportedException("SalesforceUserResolver.GetFieldProperties: users store their fields through VelririxSalesforceUserFieldConverter.");
        }

        /// <summary>
        /// Returns true when the column is mapped and has a case, after copying the user's current
        /// value into each listed field. A model of any other type is rejected with
        /// InvalidCastException.
        /// </summary>
        public override bool UpdateFromColumn(AbstractModelObject amo, string columnName)
        {
            SalesforceUser salesforceUser = amo as SalesforceUser;
            if (salesforceUser == null)
            {
                throw new InvalidCastException(string.Format("{0}: Not a Salesforceuser, but it has to be!", amo.GetType()));
            }
            // An unmapped column returns false before the switch, leaving the model untouched,
            // where OpportunityResolver throws for the same input.
            if (!ColumnFieldMap.ContainsKey(columnName))
            {
                return false;
            }

            // Stays true for every handled column, even when all of its listed names are blank and
            // nothing is set.
            bool ret = true;

            switch (columnName)
            {
                case ZCOMPANYNAME:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        // Null, empty and whitespace-only names are all skipped. For example,
                        // ZFIRSTNAME mapped to ["FirstName", " ", "GivenName"] sets FirstName and
                        // GivenName to GetFirstName() and ignores the middle entry.
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetCompanyName());
                    }
                    break;

                case ZDEFAULTCURRENCYISOCODE:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetDefaultISOCurrencyCode());
                    }
                    break;

                case ZFIRSTNAME:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetFirstName());
                    }
                    break;

                // The user's record id is copied into each mapped field like any other column
                // value.
                case ZIDENTIFIER:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetRecordId());
                    }
                    break;

                case ZISACTIVE:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        // The flag cases store the boolean results of IsActive,
                        // IsCurrentSalesforceUser and IsTombstoned, calling the method once per
                        // field name.
                        salesforceUser.SetProperty(f, salesforceUser.IsActive());
                    }
                    break;

                case ZISCURRENTUSER:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.IsCurrentSalesforceUser());
                    }
                    break;

                case ZISTOMBSTONED:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.IsTombstoned());
                    }
                    break;

                case ZLANGUAGELOCALE:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetLanguageLocale());
                    }
                    break;

                case ZLASTNAME:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetLastName());
                    }
                    break;

                case ZLOCALMODIFIEDDATE:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        // The local-modified column is backed by the _DeviceLastModifiedDate
                        // member, not by a getter method.
                        salesforceUser.SetProperty(f, salesforceUser._DeviceLastModifiedDate);
                    }
                    break;

                case ZPHOTOURL:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetPhotoUrl());
                    }
                    break;

                case ZSECTIONNAME:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetSectionName());
                    }
                    break;

                case ZSORTKEY:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetSortKey());
                    }
                    break;

                case ZSOURCE:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetSourceId());
                    }
                    break;

                case ZVISITEDAT:
                    foreach (string f in ColumnFieldMap[columnName])
                    {
                        if (string.IsNullOrWhiteSpace(f)) continue;
                        salesforceUser.SetProperty(f, salesforceUser.GetVisitedAt());
                    }
                    break;

                // Reached only for a mapped column with no constant here; the model is unchanged
                // and false is returned.
                default:
                    ret = false;
                    break;
            }

            return ret;
        }
    }
}
