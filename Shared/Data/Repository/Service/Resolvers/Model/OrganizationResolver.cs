/*
 * Copies an Organization's record id, current-organization flag and source id into the property
 * keys that ColumnFieldMap lists for the ZIDENTIFIER, ZISCURRENTORGANIZATION and ZSOURCE columns.
 * UpdateFromColumn handles one column per call and reports whether it recognized that column. The
 * inherited Synchronize runs it for every mapped column, and the inherited GetChildTable serves
 * child tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Newtonsoft.Json;

namespace Shared.Data.Repository.Service.Resolvers.Model
{
    public class OrganizationResolver : PropertyResolver
    {
        private const string ZIDENTIFIER = "ZIDENTIFIER";
        private const string ZISCURRENTORGANIZATION = "ZISCURRENTORGANIZATION";
        private const string ZSOURCE = "ZSOURCE";


        public OrganizationResolver(
            ImmutableList<string> childTableNames,
            ImmutableDictionary<string, List<string>> ColumnFieldMap,
            ImmutableDictionary<string, List<string>> searchFields,
            IVelririxLogger logger) : 
            base(childTableNames, ColumnFieldMap, searchFields, logger)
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
        /// Returns false for a column missing from ColumnFieldMap or outside the three cases, and
        /// true after writing otherwise. An object that is not an Organization raises
        /// InvalidCastException before the map is consulted.
        /// </summary>
        public override bool UpdateFromColumn(AbstractModelObject amo, string columnName)
        {
            if (!(amo is Organization organization))
            {
                throw new InvalidCastException($"{amo.GetType()}: Not a Salesforceuser, but it has to be!");
            }

            if (!ColumnFieldMap.ContainsKey(columnName))
            {
                return false;
            }
            
            bool success = true;

            switch (columnName)
            {
                case ZIDENTIFIER:
                {
                    // Null, empty and whitespace-only keys are skipped, so a map entry of ["",
                    // "orgId"] writes only orgId. ToList materializes the filtered keys so that
                    // List.ForEach can run over them.
                    ColumnFieldMap[columnName].Where(key => !string.IsNullOrWhiteSpace(key))
                        .ToList().ForEach(key =>
                        {
                            organization.SetProperty(key, organization.GetRecordId());
                        });

                    break;
                }

                case ZISCURRENTORGANIZATION:
                {
                    ColumnFieldMap[columnName].Where(key => !string.IsNullOrWhiteSpace(key))
                        .ToList().ForEach(key =>
                        {
                            // The flag is read at call time for each key. A later change to the
                            // organization is not reflected in the property until this column is
                            // updated again.
                            organization.SetProperty(key, organization.IsCurrentOrganization());
                        });

                    break;
                }

                case ZSOURCE:
                {
                    ColumnFieldMap[columnName].Where(key => !string.IsNullOrWhiteSpace(key))
                        .ToList().ForEach(key =>
                        {
                            organization.SetProperty(key, organization.GetSourceId());
                        });

                    break;
                }

                // Mapped columns other than the three above end here, and the false result makes
                // Synchronize log the column.
                default:
                    success = false;
                    break;
            }

            return success;
        }
    }
}
