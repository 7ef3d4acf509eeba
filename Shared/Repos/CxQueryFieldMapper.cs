/*
 * Supplies, per object type, a map from filter keys to columns of that type's main table.
 * CxQueryBuilder uses the keys to decide that a filter key is a main-table column, and the values
 * as column names in its SQL. Built-in types get fixed maps and custom objects get property
 * columns numbered by position. Any other type gets an empty map, which sends every key to the
 * fields or relations tables. Each call builds a new dictionary, and lookups use the default
 * case-sensitive string comparison, so name and Name differ.
 */
using Shared.Constants;
using Shared.DbConfig;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Repos
{
    public static class CxQueryFieldMapper
    {
        /// <summary>
        /// Account, Contact and Lead get separate maps though they share a table, so a key can be a
        /// column for one and fall to the fields table for another; Title is a column for Contact
        /// and Lead but not Account.
        /// </summary>
        public static Dictionary<string, string> Map(string objectType)
        {
            switch (objectType)
            {
                case "Contact":
                {
                    return MapPerson();
                }
                case "Account":
                {
                    return MapAccount();
                }
                case "Lead":
                {
                    return MapLead();
                }
                case "Opportunity":
                {
                    return MapOpportunity();
                }
                default:
                {
                    if (objectType == SharedConstants.META_USER)
                    {
                        return MapUser();
                    }
                    break;
                }
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Example: FieldProperties Name, Status gives Name to ZPROPERTY1 and Status to ZPROPERTY2,
        /// then the fixed keys are added. Duplicate property names make ToDictionary throw
        /// ArgumentException, and a null config or empty list gives an empty map.
        /// </summary>
        public static Dictionary<string, string> MapCustomObject(CustomObjectConfig config)
        {
            if (config?.FieldProperties?.Any() == true)
            {
                // propertyN => ZPROPERTYN (where N = index + 1)

                var dict = config.FieldProperties
                                 .Select((x, i) => new KeyValuePair<string, string>(x, $"ZPROPERTY{(i + 1)}"))
                                 .ToDictionary(x => x.Key, x => x.Value);

                // Set after the numbered entries, so a property with one of these names is
                // remapped to the fixed column.
                dict["id"] = "ZIDENTIFIER";
                dict["RecordTypeId"] = "ZRECORDTYPEID";
                dict["Division__s"] = "ZDIVISION";

                return dict;
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Used for Contact.
        /// </summary>
        private static Dictionary<string, string> MapPerson()
        {
            return new Dictionary<string, string>
            {
                { @"is_favorite", @"ZISFAVORITE" },
                { @"is_hidden", @"ZISHIDDEN" },
                { @"source_id", @"ZSOURCE" },
                { @"id", @"ZRECORDID" },
                { @"remote_id", @"ZREMOTEID" },
                { @"Name", @"ZNAME" },
                { @"FirstName", @"ZFIRSTNAME" },
                { @"Title", @"ZJOBTITLE" },
                { @"LastName", @"ZLASTNAME" },
                { @"Division__s", @"ZDIVISION" }
            };
        }

        /// <summary>
        /// Built for the user type; its active-status key maps to ZISACTIVE, the column
        /// EncloseUserFinalQuery already requires to be 1.
        /// </summary>
        private static Dictionary<string, string> MapUser()
        {
            return new Dictionary<string, string>
            {
                { @"CompanyName", @"ZCOMPANYNAME" },
                { @"DefaultCurrencyIsoCode", @"ZDEFAULTCURRENCYISOCODE" },
                { @"source_id", @"ZSOURCE" },
                { @"id", @"ZIDENTIFIER" },
                { SharedConstants.FIELD_USER_IS_ACTIVE, @"ZISACTIVE" },
                { @"IsCurrentUser", @"ZISCURRENTUSER" },
                { SharedConstants.FIELD_USER_FIRST_NAME, @"ZFIRSTNAME" },
                { SharedConstants.FIELD_USER_LAST_NAME, @"ZLASTNAME" },
                { @"Language", @"ZLANGUAGELOCALE" },
                { @"SmallPhotoUrl", @"ZPHOTOURL" },
                { @"Division__s", @"ZDIVISION" }
            };
        }

        private static Dictionary<string, string> MapAccount()
        {
            return new Dictionary<string, string>
            {
                { @"is_favorite", @"ZISFAVORITE" },
                { @"is_hidden", @"ZISHIDDEN" },
                { @"source_id", @"ZSOURCE" },
                { @"id", @"ZRECORDID" },
                { @"remote_id", @"ZREMOTEID" },
                { @"Name", @"ZNAME" },
                { @"Division__s", @"ZDIVISION" }
            };
        }

        private static Dictionary<string, string> MapLead()
        {
            return new Dictionary<string, string>
            {
                { @"is_favorite", @"ZISFAVORITE" },
                { @"is_hidden", @"ZISHIDDEN" },
                { @"source_id", @"ZSOURCE" },
                { @"id", @"ZRECORDID" },
                { @"remote_id", @"ZREMOTEID" },
                { @"Name", @"ZNAME" },
                { @"Company", @"ZCOMPANYNAME" },
                { @"FirstName", @"ZFIRSTNAME" },
                { @"Title", @"ZJOBTITLE" },
                { @"LastName", @"ZLASTNAME" },
                { @"Division__s", @"ZDIVISION" }
            };
        }

        /// <summary>
        /// Type maps to ZTYPE, which for opportunities is a plain column that
        /// OpportunitySearchClause searches, with no type filter in any opportunity query.
        /// </summary>
        private static Dictionary<string, string> MapOpportunity()
        {
            return new Dictionary<string, string>
            {
                { @"IsClosed", @"ZISCLOSED" },
                { @"IsWon", @"ZISWON" },
                { @"source_id", @"ZSOURCE" },
                { @"CloseDate", @"ZCLOSEDATE" },
                { @"Amount", @"ZAMOUNT" },
                { @"ExpectedRevenue", @"ZEXPECTEDREVENUE" },
                { @"Probability", @"ZPROBABILITY" },
                { @"TotalOpportunityQuantity", @"ZQUANTITY" },
                { SharedConstants.FIELD_FORECAST_CATEGORY_NAME, @"ZFORECASTCATEGORY" },
                { @"id", @"ZIDENTIFIER" },
                { @"LeadSource", @"ZLEADSOURCE" },
                { @"Name", @"ZNAME" },
                { @"NextStep", @"ZNEXTSTEP" },
                { @"Description", @"ZOPPORTUNITYDESCRIPTION" },
                { @"RecordTypeId", @"ZRECORDTYPEID" },
                { SharedConstants.FIELD_STAGE_NAME, @"ZSTAGENAME" },
                { @"Type", @"ZTYPE" },
                { @"Division__s", @"ZDIVISION" }
            };
        }
    }
}
