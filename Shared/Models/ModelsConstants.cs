/*
 * Holds the string names used for record types and metadata keys, plus the enums and mappings that
 * translate between them. FromFieldTypeToPropertyDataType turns a field type string into the
 * PropertyDataType that DataTypeConverter.AsType switches on. ConvertTypeStringToEnum, the
 * ModelType constructors and ModelType.ToEnum all map type strings to VelririxObjectType, but each
 * accepts a different set of spellings. ModelType pairs an enum value with its metadata type
 * string, so "Person" and "Contact", or "Company" and "Account", name the same kind of record.
 */
using System.Collections.Generic;
using Shared.Constants;
using System.Collections.Immutable;
using System;
using Newtonsoft.Json.Linq;

namespace Shared.Models
{
    public static class ModelConstants
    {
        /// <summary>
        /// Several TYPE_ values equal a META_ value (Lead, Opportunity, CustomObject). Person and
        /// Company do not, and below they map to the META_ spellings Contact and Account.
        /// </summary>
        public const string TYPE_COMPANY = "Company";
        public const string TYPE_LEAD = "Lead";
        public const string TYPE_OPPORTUNITY = "Opportunity";
        public const string TYPE_PERSON = "Person";
        public const string TYPE_USER = "User";
        public const string TYPE_CUSTOM_OBJECT = "CustomObject";

        /// <summary>
        /// The PascalCase values name record types and the snake_case ones name field keys.
        /// </summary>
        public const string META_ACCOUNT = "Account";
        public const string META_CALL = "Call";
        public const string META_CAP_CREATED_AT = "CreatedAt";
        public const string META_COACHING_NOTE = "CoachingNote";
        public const string META_CONTACT = "Contact";
        public const string META_CONTACT_IDS = "contact_ids";
        public const string META_CREATED_AT = "created_at";
        public const string META_CUSTOM_OBJECT = "CustomObject";
        public const string META_EMAIL = "Email";
        public const string META_EVENT = "Event";
        public const string META_EVENT_LOG = "EventLog";
        public const string META_FEED_TOMBSTONE = "feed_tombstone";
        public const string META_IS_ACTIVITY = "is_activity";
        public const string META_LEAD = "Lead";
        public const string META_LOG = "Log";
        public const string META_MASTER_CALL = "MasterCall";
        public const string META_MASTER_EMAIL = "MasterEmail";
        public const string META_MASTER_EVENT = "MasterEvent";
        public const string META_MASTER_ID = "master_id";
        public const string META_MODIFIED_AT = "modified_at";
        public const string META_NEXT_STEP = "NextStep";
        public const string META_NOTE = "Note";
        public const string META_OPPORTUNITY = "Opportunity";
        public const string META_OPPORTUNITY_CONTACT_ROLE = "OpportunityContactRole";
        public const string META_OPPORTUNITY_ID = "opportunity_id";
        public const string META_PUSH_TO_SOURCE_IDS = "push_to_source_ids";
        public const string META_PUSHED_SOURCE_IDS = "pushed_source_ids";
        public const string META_RELATED_IDS = "related_ids";
        public const string META_SALESFORCE_ERROR_CODE = "salesforce_error_code";
        public const string META_SALESFORCE_ERROR_FIELDS = "salesforce_error_fields";
        public const string META_SALESFORCE_ERROR_MESSAGE = "salesforce_error_message";
        public const string META_SYRIVEX_RECORD_ID = "syrivex_record_id";
        public const string META_SALESFORCE_STATUS = "salesforce_status";
        public const string META_SYNC_ERROR_CODE = "sync_error_code";
        public const string META_SYNC_ERROR_FIELDS = "sync_error_fields";
        public const string META_SYNC_ERROR_MESSAGE = "sync_error_message";
        public const string META_SYNC_STATUS = "sync_status";
        public const string META_TASK = "Task";
        public const string META_TYPE = "type";
        public const string META_UNPUSH_FROM_SOURCE_IDS = "unpush_from_source_ids";
        public const string META_UPDATED_AT = "updated_at";
        public const string META_USER = "User";
        public const string OPPORTUNITY_ROLE_RECORD_TYPE_NAME = "SalesforceDefault";

        /// <summary>
        /// Matching is exact and case-sensitive, so "Date" or "INT" falls through to String. Null
        /// or empty gives Default, "currency", "percent" and "double" all give Double, and "int"
        /// gives Long. Every listed text type shares the default branch with unknown types and
        /// gives String. Number, List and Unset are never returned here.
        /// </summary>
        public static PropertyDataType FromFieldTypeToPropertyDataType(string fieldType)
        {
            if (string.IsNullOrEmpty(fieldType))
            {
                return PropertyDataType.Default;
            }

            switch (fieldType)
            {
                case "date":
                    return PropertyDataType.Date;
                case "datetime":
                    return PropertyDataType.DateTime;
                case "boolean":
                    return PropertyDataType.Boolean;
                case "currency":
                case "percent":
                case "double":
                    return PropertyDataType.Double;
                case "int":
                    return PropertyDataType.Long;
                case "reference":
                    return PropertyDataType.Reference;
                case "string":
                case "picklist":
                case "textarea":
                case "multipicklist":
                case "email":
                case "phone":
                case "url":
                case "combobox":
                case "contactPhone":
                case "contactEmail":
                case "location":
                case "encryptedstring":
                case "blank":
                case "emailgroup":
                case "phonegroup":
                default:
                    return PropertyDataType.String;
            }
        }

        /// <summary>
        /// Throws NullReferenceException on null. "Contact" and "Account" are tested first because
        /// they are not enum names. Any other text goes to Enum.TryParse, which here is
        /// case-sensitive and accepts any enum name, such as "Lead" or "Unknown". It also accepts
        /// numeric text, so "3" gives Person. Text it cannot parse gives Invalid.
        /// </summary>
        public static VelririxObjectType ConvertTypeStringToEnum(string type)
        {
            if (type.Equals("Contact") || type.Equals(VelririxObjectType.Person.ToString()))
            {
                return VelririxObjectType.Person;
            }

            if (type.Equals("Account") || type.Equals(VelririxObjectType.Company.ToString()))
            {
                return VelririxObjectType.Company;
            }

            try
            {
                var parseResult = Enum.TryParse<VelririxObjectType>(type, out var result);
                return parseResult ? result : VelririxObjectType.Invalid;
            }
            catch (Exception e)
            {
                return VelririxObjectType.Invalid;
            }
        }

        /// <summary>
        /// Lists the record types for the standard objects; the user entry comes from
        /// SharedConstants.META_USER rather than this class's META_USER. This field is readonly,
        /// unlike the two lists below, which can be replaced as a whole though not changed in
        /// place.
        /// </summary>
        public static readonly ImmutableList<string> STANDARD_SF_AMO_META_TYPES = new List<string>
        {
            META_ACCOUNT,
            META_CONTACT,
            META_LEAD,
            META_OPPORTUNITY,
            SharedConstants.META_USER
        }.ToImmutableList();

        public static ImmutableList<string> STANDARD_SF_CONTACT_META_TYPES = new List<string>
        {
            META_ACCOUNT,
            META_CONTACT,
        }.ToImmutableList();

        /// <summary>
        /// Lists the record types counted as activities. The master call, email and event types and
        /// the event log are not in it.
        /// </summary>
        public static ImmutableList<string> STANDARD_SF_ACTIVITY_META_TYPES = new List<string>
        {
            META_CALL,
            META_EMAIL,
            META_EVENT,
            META_LOG,
            META_NOTE,
            META_TASK
        }.ToImmutableList();

        /// <summary>
        /// Pairs a VelririxObjectType with its metadata type string; both are set once in a
        /// constructor and read-only afterwards. Input a constructor does not know leaves Type as
        /// Invalid and MetaType empty, so callers test Type instead of catching errors.
        /// </summary>
        public class ModelType
        {
            /// <summary>
            /// Covers more values than the string constructor: Organization, Profile and Role map
            /// to SharedConstants names here but cannot be built from a string. Invalid and Unknown
            /// take the default branch, which overwrites Type with Invalid, so new
            /// ModelType(Unknown).Type is Invalid.
            /// </summary>
            public ModelType(VelririxObjectType t)
            {
                Type = t;
                switch (t)
                {
                    case VelririxObjectType.Company:
                        MetaType = META_ACCOUNT;
                        break;
                    case VelririxObjectType.CustomObject:
                        MetaType = META_CUSTOM_OBJECT;
                        break;
                    case VelririxObjectType.Lead:
                        MetaType = META_LEAD;
                        break;
                    case VelririxObjectType.Opportunity:
                        MetaType = META_OPPORTUNITY;
                        break;
                    case VelririxObjectType.OpportunityContactRole:
                        MetaType = META_OPPORTUNITY_CONTACT_ROLE;
                        break;
                    case VelririxObjectType.Person:
                        MetaType = META_CONTACT;
                        break;
                    case VelririxObjectType.User:
                        MetaType = SharedConstants.META_USER;
                        break;
                    case VelririxObjectType.Organization:
                        MetaType = SharedConstants.META_ORGANIZATION;
                        break;
                    case VelririxObjectType.Profile:
                        MetaType = SharedConstants.META_USER_PROFILE;
                        break;
                    case VelririxObjectType.Role:
                        MetaType = SharedConstants.META_USER_ROLE;
                        break;
                    default:
                        MetaType = string.Empty;
                        Type = VelririxObjectType.Invalid;
                        break;
                }
            }

            /// <summary>
            /// Accepts one case-sensitive spelling per type, and null throws. Person is taken by
            /// its TYPE_ name and Company by its META_ name. So "Person" gives MetaType "Contact",
            /// while "Contact" itself and "Company" give Invalid; use ToEnum when either spelling
            /// must be accepted.
            /// </summary>
            public ModelType(string s)
            {
                if (s.Equals(TYPE_PERSON))
                {
                    MetaType = META_CONTACT;
                    Type = VelririxObjectType.Person;
                }
                else if (s.Equals(TYPE_LEAD))
                {
                    MetaType = s;
                    Type = VelririxObjectType.Lead;
                }
                else if (s.Equals(ModelConstants.META_ACCOUNT))
                {
                    MetaType = s;
                    Type = VelririxObjectType.Company;
                }
                else if (s.Equals(SharedConstants.META_USER))
                {
                    MetaType = s;
                    Type = VelririxObjectType.User;
                }
                else if (s.Equals(ModelConstants.TYPE_OPPORTUNITY))
                {
                    MetaType = s;
                    Type = VelririxObjectType.Opportunity;
                }
                else if (s.Equals(ModelConstants.META_OPPORTUNITY_CONTACT_ROLE))
                {
                    MetaType = s;
                    Type = VelririxObjectType.OpportunityContactRole;
                }
                else if (s.Equals(ModelConstants.TYPE_CUSTOM_OBJECT))
                {
                    MetaType = s;
                    Type = VelririxObjectType.CustomObject;
                }
                else
                {
                    MetaType = string.Empty;
                    Type = VelririxObjectType.Invalid;
                }
            }

            public string MetaType { get; }
            public VelririxObjectType Type { get; }

            /// <summary>
            /// Accepts both the META_ spelling and the enum name for each type, so "Contact" and
            /// "Person" both give Person. Organization, Profile and Role are not recognised here
            /// and give Invalid like any other text; null throws.
            /// </summary>
            public static VelririxObjectType ToEnum(string s)
            {
                if (s.Equals(META_CONTACT) || s.Equals(VelririxObjectType.Person.ToString()))
                {
                    return VelririxObjectType.Person;
                }

                if (s.Equals(META_LEAD) || s.Equals(VelririxObjectType.Lead.ToString()))
                {
                    return VelririxObjectType.Lead;
                }

                if (s.Equals(META_ACCOUNT) || s.Equals(VelririxObjectType.Company.ToString()))
                {
                    return VelririxObjectType.Company;
                }

                if (s.Equals(SharedConstants.META_USER) || s.Equals(VelririxObjectType.User.ToString()))
                {
                    return VelririxObjectType.User;
                }

                if (s.Equals(META_OPPORTUNITY) || s.Equals(VelririxObjectType.Opportunity.ToString()))
                {
                    return VelririxObjectType.Opportunity;
                }

                if (s.Equals(META_OPPORTUNITY_CONTACT_ROLE) || s.Equals(VelririxObjectType.OpportunityContactRole.ToString()))
                {
                    return VelririxObjectType.OpportunityContactRole;
                }

                if (s.Equals(ModelConstants.TYPE_CUSTOM_OBJECT) || s.Equals(VelririxObjectType.CustomObject.ToString()))
                {
                    return VelririxObjectType.CustomObject;
                }

                return VelririxObjectType.Invalid;
            }

            /// <summary>
            /// Returns the enum name, not MetaType: a ModelType built from Company gives "Company"
            /// while its MetaType is "Account". A null t throws.
            /// </summary>
            public static string ModelTypeToString(ModelType t)
            {
                return t.Type.ToString();
            }
        }

        public enum AddressType
        {
            Address,
            BillingAddress,
            MailingAddress,
            OtherAddress,
            ShippingAddress
        }

        /// <summary>
        /// Default is first, so an unset value of this type is Default. DataTypeConverter.AsType
        /// returns values of Default, List and Unset unchanged.
        /// </summary>
        public enum PropertyDataType
        {
            Default,
            Boolean,
            Date,
            DateTime,
            Double,
            Long,
            Number,
            Reference,
            String,
            List,
            Unset
        }

        /// <summary>
        /// Invalid is first, so the default value of this enum is Invalid, the same value the
        /// mappings above return for unknown input.
        /// </summary>
        public enum VelririxObjectType
        {
            Invalid,
            Company,
            Lead,
            Person,
            Opportunity,
            OpportunityContactRole,
            CustomObject,
            User,
            Organization,
            Profile,
            Role,
            Unknown
        }
    }
}
