/*
 * Holds the string names of field data types as constants, so code that branches on a field's type
 * compares against one shared spelling instead of literals.
 */
namespace Shared.Constants
{
    public static class FieldType
    {
        /// <summary>
        /// These are plain strings, and == or string.Equals without options compares them ordinally
        /// and case-sensitively, so a type read as "Boolean" would not match TYPE_BOOLEAN.
        /// </summary>
        public const string TYPE_BOOLEAN = "boolean";
        public const string TYPE_CHECKBOX = "checkbox";
        public const string TYPE_COMBO_BOX = "combobox";
        public const string TYPE_CURRENCY = "currency";
        public const string TYPE_DATE = "date";
        public const string TYPE_DATETIME = "datetime";
        public const string TYPE_DOUBLE = "double";
        public const string TYPE_EMAIL = "email";
        public const string TYPE_ENCRYPTED_STRING = "encryptedstring";
        public const string TYPE_INT = "int";
        public const string TYPE_LOCATION = "location";
        public const string TYPE_MULTI_PICKLIST = "multipicklist";
        public const string TYPE_PERCENT = "percent";
        public const string TYPE_PHONE = "phone";
        public const string TYPE_PICKLIST = "picklist";
        public const string TYPE_REFERENCE = "reference";
        public const string TYPE_REFERENCE_MULTIPLE = "referencemultiple";
        public const string TYPE_SF_EVENT_DETAIL_LINK = "sfeventdetaillink";
        public const string TYPE_STRING = "string";
        public const string TYPE_TEXTAREA = "textarea";
        public const string TYPE_HTML = "html";
        public const string TYPE_TIME = "time";
        public const string TYPE_URL = "url";
        public const string TYPE_BLANK = "blank";
        /// <summary>
        /// Several values from here on use mixed case, such as "contactEmail" and "clickableView",
        /// and the last two begin with a capital letter, so any lookup must keep that exact casing.
        /// </summary>
        public const string TYPE_CONTACT_EMAIL = "contactEmail";
        public const string TYPE_CONTACT_PHONE = "contactPhone";
        public const string TYPE_EMAIL_GROUP = "emailgroup";
        public const string TYPE_PHONE_GROUP = "phonegroup";
        public const string TYPE_SINGLE_CLICKABLE_VIEW = "clickableView";
        public const string TYPE_USER_CREATED_EMAIL_LIST = "userCreatedEmailList";
        public const string TYPE_SALESFORCE_OBJECT = "SalesforceObject";
        public const string TYPE_SECTION = "Section";
    }
}
