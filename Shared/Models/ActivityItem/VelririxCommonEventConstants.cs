namespace Shared.Models.ActivityItem
{
    /// <summary>
    /// This file contains keys that are common event columns both in Velririx and Salesforce
    /// </summary>
    public static class VelririxCommonEventConstants
    {
        //all these android constants refer only to the Event table fields
        public const string IOS_LOCAL_PREFIX = "ios:";
        /// <summary>
        /// Every android: and ios: key below begins with its platform prefix, so a StartsWith test
        /// on these prefixes picks out the device-local keys and none of the others in this class.
        /// </summary>
        public const string ANDROID_LOCAL_PREFIX = "android:";
        public const string ANDROID_LOCAL_IDENTIFIER = "android:LocalIdentifier";
        public const string ANDROID_LOCAL_EVENT_ROW_ID = "android:RowId";
        public const string ANDROID_CALENDAR_NAME = "android:CalendarName";
        public const string ANDROID_ACCOUNT_NAME = "android:AccountName";
        public const string ANDROID_ACCOUNT_TYPE = "android:AccountType";
        public const string ANDROID_LOCAL_MODIFIED_DATE = "android:LocalModifiedDate";
        public const string ANDROID_LOCAL_CREATED_DATE = "android:LocalCreatedDate";

        /// <summary>
        /// iOS keys use snake_case after the prefix while Android keys use PascalCase. Copy each
        /// spelling as written rather than deriving one from the other.
        /// </summary>
        public const string IOS_EXTERNAL_IDENTIFIER = "ios:external_identifier";
        public const string IOS_LOCAL_IDENTIFIER = "ios:local_identifier";
        public const string IOS_CALENDAR_IDENTIFIER = "ios:calendar_identifier";
        public const string IOS_CALENDAR_NAME = "ios:calendar_name";
        public const string IOS_LOCAL_MODIFIED_DATE = "ios:local_modified_date";
        public const string IOS_LOCAL_CREATED_DATE = "ios:local_created_date";

        public const string IOS_DELETION_DETECTION_COUNT = "ios:deletion_detection_count";
        public const string IOS_DELETION_DETECTION_DATE = "ios:deletion_detection_date";

        //all these keys refer only to Velririx's new custom fields

        public const string START_AT_VELRIRIX = "VelririxStartDateTime";
        /// <summary>
        /// Most Velririx keys are "Velririx" plus the Salesforce name, e.g. "Velririx" +
        /// "StartDateTime" gives "VelririxStartDateTime".
        /// </summary>
        public const string START_AT_SF = "StartDateTime";
        public const string END_AT_VELRIRIX = "VelririxEndDateTime";
        public const string END_AT_SF = "EndDateTime";
        public const string DESCRIPTION_VELRIRIX = "VelririxDescription";
        public const string DESCRIPTION_SF = "Description";
        public const string ALL_DAY_VELRIRIX = "VelririxIsAllDayEvent";
        public const string ALL_DAY_SF = "IsAllDayEvent";
        /// <summary>
        /// Subject has no Salesforce counterpart constant in this class.
        /// </summary>
        public const string SUBJECT_VELRIRIX = "VelririxSubject";
        public const string LOCATION_VELRIRIX = "VelririxLocation";
        public const string LOCATION_SF = "Location";
        public const string REMINDER_VELRIRIX = "VelririxReminderDateTime";
        public const string REMINDER_SF = "ReminderDateTime";
        public const string TYPE_SF = "Type";
        public const string IS_REMINDER_SET_SF = "IsReminderSet";
        public const string RELATIONS_SF = "WhoRelations";
        public const string IS_RECURRENCE_SF = "IsRecurrence";
        public const string RECURRENCE_ACTIVITY_ID = "RecurrenceActivityId";
        /// <summary>
        /// STATUS, URL and TIMEZONE carry the "Velririx" prefix in their values, even though the
        /// constant names do not.
        /// </summary>
        public const string STATUS = "VelririxStatus";
        public const string URL = "VelririxUrl";
        public const string TIMEZONE = "VelririxTimezone";

        public const string IS_RECURRING_VELRIRIX = "VelririxIsRecurring";
        public const string IS_LOCAL_EDITABLE = "VelririxLocalEventIsEditable";

        /// <summary>
        /// These differ from the "__Latitude__s" and "__Longitude__s" values in
        /// VelririxCustomFieldsActivityItemConstants.
        /// </summary>
        public const string LATITUDE_VELRIRIX = "VelririxLatitude";
        public const string LONGITUDE_VELRIRIX = "VelririxLongitude";

        // local/internal naming only
        public const string LOCAL_ORGANIZER = "LocalOrganizer";
        /// <summary>
        /// snake_case, unlike the PascalCase organizer keys around it.
        /// </summary>
        public const string ORGANIZER_EMAIL = "organizer_email";

        // local and backup for salesforce (as Reference Object List)
        public const string LOCAL_INVITEES = "LocalInvitees";

        // VELRIRIX CANONICAL Naming (remote)
        public const string VELRIRIX_ORGANIZER = "VelririxOrganizer";
        public const string VELRIRIX_INVITEES = "VelririxInvitees";

        // field names that are used in the Syrivex
        public const string FIELD_ORGANIZER = "Organizer";
        public const string FIELD_INVITEES = "Invitees";

        // OLD SF naming (last resort, or migration only)
        public const int MAX_SALESFORCE_PARENT_PEOPLE = 50;
        /// <summary>
        /// People and leads are capped separately: up to 50 people, but a single lead.
        /// </summary>
        public const int MAX_SALESFORCE_PARENT_LEADS = 1; //as Salesforce only supports one lead

        public const string SALESFORCE_RELATIONS = "SalesforceRelations"; // [ {"Contact": "saleforce contact id"...
        public const string SALESFORCE_PARENTS = "Parents"; // ex: "SALESFORCE_PARENTS" : ["contact id 1", "contact id 2"]
        public const string SALESFORCE_ATTENDEES = "Attendees"; // aka WhoRelations

    }
}
