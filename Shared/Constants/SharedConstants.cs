/*
 * Holds the key strings, numeric codes and enums used to read and write records, their metadata
 * blocks and their sync state across several source systems. Most members are compile-time
 * constants, but one group are static properties whose values depend on the active source.
 * SetSource fills that group, choosing one naming scheme for the evlevex source and another for
 * every other value. Those properties stay null until SetSource runs, so it must be called before
 * any code reads them. Calling it again replaces every one of them at once.
 */
using System;
using System.Threading.Tasks;

namespace Shared.Constants
{
    /// <summary>
    /// The class is static and not partial, so every member is reached through the type name. Its
    /// only mutable state is the source-dependent property group.
    /// </summary>
    public static class  SharedConstants
    {
        //Field constants (velririx)

        public const string FIELD_ADDRESSES_VELRIRIX = "addresses_velririx";
        /// <summary>
        /// Several keys repeat the same string under different names. FIELD_ID and FIELD_DATA_ID
        /// are both "Id", and FIELD_DESCRIPTION and FIELD_OPPORTUNITY_DESCRIPTION are both
        /// "Description", so a key read back cannot show which constant produced it.
        /// </summary>
        public const string FIELD_ALL_PEOPLE_BY_EMAIL_ADDRESSES = "all_people_by_email_addresses";
        public const string FIELD_AMOUNT = "Amount";
        public const string FIELD_BIRTHDATE = "Birthdate";
        /// <summary>
        /// Ends in the same "_velririx" text that SUFFIX_VELRIRIX and FIELD_SUFFIX_VELRIRIX hold.
        /// Other paired keys follow this pattern: "OwnerId" plus "_velririx" gives
        /// "OwnerId_velririx".
        /// </summary>
        public const string FIELD_CALL_TARGET_CONTACT = "CallTargetContact_velririx";
        public const string FIELD_CALL_TIMESTAMP = "CallTimestamp";
        public const string FIELD_CAMPAIGN_ID = "CampaignId";
        public const string FIELD_CLOSE_DATE = "CloseDate";
        public const string FIELD_COMPANY = "Company";
        public const string FIELD_COMPANY_NAME = "CompanyName";
        public const string FIELD_CONTACT_ROLES = "contact_roles";
        public const string FIELD_CURRENCY_ISO_CODE = "CurrencyIsoCode";
        public const string FIELD_DATA_ACTIVITY_DATE = "ActivityDate";
        public const string FIELD_DATA_BODY = "body";
        /// <summary>
        /// Differs from FIELD_DATA_DUE_AT only in casing and underscore, so the two are distinct
        /// keys.
        /// </summary>
        public const string FIELD_DATA_CAP_DUE_AT = "DueAt";
        public const string FIELD_DATA_DUE_AT = "due_at";
        public const string FIELD_DATA_COMPLETED = "completed";
        public const string FIELD_DATA_CREATED_DATE = "CreatedDate";
        public const string FIELD_DATA_DESCRIPTION = "description";
        public const string FIELD_DATA_EMAIL_NAMES = "email_names";
        public const string FIELD_DATA_ID = "Id";
        public const string FIELD_DATA_LAST_MODIFIED_DATE = "LastModifiedDate";
        public const string FIELD_DATA_PRIORITY = "priority";
        public const string FIELD_DATA_REMIND_AT = "remind_at";
        public const string FIELD_DEFAULT_CURRENCY_ISO_CODE = "DefaultCurrencyIsoCode";
        public const string FIELD_DELETED_IDENTIFIER = "deleted_identifier";
        public const string FIELD_DEPARTMENT = "Department";
        public const string FIELD_DESCRIPTION = "Description";
        /// <summary>
        /// These aliases copy constants defined on Shared.Models.ActivityItem types. C# allows this
        /// only because those are constants too, and their values are compiled into any code that
        /// reads them.
        /// </summary>
        public const string FIELD_ACTIVITY_DATE = Shared.Models.ActivityItem.VelririxTaskConstants.DATA_ACTIVITY_DATE;
        public const string DATA_DUE_DATE = Shared.Models.ActivityItem.VelririxTaskConstants.DATA_DUE_AT;
        public const string DATA_STATUS = Shared.Models.ActivityItem.VelririxTaskConstants.DATA_STATUS;
        public const string FIELD_SUBJECT_VELRIRIX = Shared.Models.ActivityItem.VelririxCommonEventConstants.SUBJECT_VELRIRIX;
        public const string FIELD_DESCRIPTION_VELRIRIX = Shared.Models.ActivityItem.VelririxCommonEventConstants.DESCRIPTION_VELRIRIX;
        public const string FIELD_STARTDATETIME = Shared.Models.ActivityItem.VelririxCommonEventConstants.START_AT_SF;
        public const string FIELD_STARTDATETIME_VELRIRIX = Shared.Models.ActivityItem.VelririxCommonEventConstants.START_AT_VELRIRIX;
        public const string FIELD_ENDDATETIME = Shared.Models.ActivityItem.VelririxCommonEventConstants.END_AT_SF;
        public const string FIELD_ENDDATETIME_VELRIRIX = Shared.Models.ActivityItem.VelririxCommonEventConstants.END_AT_VELRIRIX;
        public const string FIELD_IS_ALL_DAY_EVENT_VELRIRIX = Shared.Models.ActivityItem.VelririxCommonEventConstants.ALL_DAY_VELRIRIX;
        public const string FIELD_LOCATION = Shared.Models.ActivityItem.VelririxCommonEventConstants.LOCATION_SF;
        public const string FIELD_LOCATION_VELRIRIX = Shared.Models.ActivityItem.VelririxCommonEventConstants.LOCATION_VELRIRIX;
        public const string FIELD_DETACHED_FIELD_KEYS = "detached_fields";
        /// <summary>
        /// Unlike the other keys, this one contains a space.
        /// </summary>
        public const string FIELD_DUE_DATE = "Due Date";
        public const string FIELD_EMAILS_VELRIRIX = "emails_velririx";
        public const string FIELD_EVENT_IDS = "event_ids";
        public const string FIELD_EXPECTED_REVENUE = "ExpectedRevenue";
        public const string FIELD_FEED_TOMBSTONE = "feed_tombstone";
        public const string FIELD_FIRST_NAME = "FirstName";
        public const string FIELD_FOLLOW_UP_TASK_IDS = "follow_up_task_ids";
        public const string FIELD_FORECAST_CATEGORY = "ForecastCategory";
        public const string FIELD_HAS_ADDRESS = "HasAddress";
        public const string FIELD_HAS_EMAIL = "HasEmail";
        public const string FIELD_ID = "Id";
        public const string FIELD_IGNORES_SYRIVEX_COMPONENT = "VelririxIgnoresSyriVexComponent";
        public const string FIELD_IS_CLOSED = "IsClosed";
        public const string FIELD_IS_CURRENT_USER = "IsCurrentUser";
        public const string FIELD_IS_CURRENT_ORGANIZATION = "IsCurrentOrganization";
        public const string FIELD_IS_FAVORITE = "is_favorite";
        public const string FIELD_IS_HIDDEN = "is_hidden";
        public const string FIELD_IS_IN_LIST_DEFAULT = "IsInList";
        public const string FIELD_IS_STARRED = "IsStarred";
        public const string FIELD_IS_TOMBSTONED = "IsTombstoned";
        public const string FIELD_IS_WON = "IsWon";
        public const string FIELD_JOB_TITLE = "Title";
        public const string FIELD_LANGUAGE_LOCALE = "Language";
        public const string FIELD_LAST_NAME = "LastName";
        public const string FIELD_LEAD_SOURCE = "LeadSource";
        public const string FIELD_LOCAL_INVITEES = "LocalInvitees";
        public const string FIELD_LOCAL_MODIFIED_DATE = "local_modified_date";
        public const string FIELD_LOG_IDS = "log_ids";
        public const string FIELD_MASTER_ITEM = "masterItem";
        public const string FIELD_MIDDLE_NAME = "MiddleName";
        public const string FIELD_MERGED_CONTACT_ID = "MergedContact";
        public const string FIELD_Z3_MERGED_CONTACT = "Z3MergedContact";
        public const string FIELD_NAME = "Name";
        public const string FIELD_NAME_EXTRA = "FieldNameExtra";
        public const string FIELD_NEEDS_SYNC = "NeedsSync";
        public const string FIELD_NEXT_STEP = "NextStep";
        public const string FIELD_NOTE_IDS = "note_ids";
        public const string FIELD_OPPORTUNITY_DESCRIPTION = "Description";
        public const string FIELD_OPPORTUNITY_TYPE = "Type";
        public const string FIELD_ORIGINAL_ID = "original_id";
        public const string FIELD_OWNER_NAME = "OwnerName";
        public const string FIELD_PHONE_NUMBER = "PhoneNumber";
        public const string FIELD_PHONES_VELRIRIX = "phones_velririx";
        public const string FIELD_PHOTO_URL = "SmallPhotoUrl";
        public const string FIELD_LARGE_PHOTO_URL = "PhotoUrl";
        public const string FIELD_PRIMARY = "IsPrimary";
        public const string FIELD_PROBABILITY = "Probability";
        /// <summary>
        /// Ten numbered generic property keys, Property1 to Property10. The constant names use two
        /// digits to keep them in order, while the values have no leading zero.
        /// </summary>
        public const string FIELD_PROPERTY_01 = "Property1";
        public const string FIELD_PROPERTY_02 = "Property2";
        public const string FIELD_PROPERTY_03 = "Property3";
        public const string FIELD_PROPERTY_04 = "Property4";
        public const string FIELD_PROPERTY_05 = "Property5";
        public const string FIELD_PROPERTY_06 = "Property6";
        public const string FIELD_PROPERTY_07 = "Property7";
        public const string FIELD_PROPERTY_08 = "Property8";
        public const string FIELD_PROPERTY_09 = "Property9";
        public const string FIELD_PROPERTY_10 = "Property10";
        public const string FIELD_QUANTITY = "TotalOpportunityQuantity";
        /// <summary>
        /// This is a lower-case "id", distinct from FIELD_ID's "Id" and equal to the ID data
        /// constant further down.
        /// </summary>
        public const string FIELD_RECORD_ID = "id";
        /// <summary>
        /// Uses the same numbering as the property keys: FIELD_RECORD_IS_IN_LIST_01 holds
        /// "IsInList1", and FIELD_IS_IN_LIST_DEFAULT is the unnumbered "IsInList".
        /// </summary>
        public const string FIELD_RECORD_IS_IN_LIST_01 = "IsInList1";
        public const string FIELD_RECORD_IS_IN_LIST_02 = "IsInList2";
        public const string FIELD_RECORD_IS_IN_LIST_03 = "IsInList3";
        public const string FIELD_RECORD_IS_IN_LIST_04 = "IsInList4";
        public const string FIELD_RECORD_IS_IN_LIST_05 = "IsInList5";
        public const string FIELD_RECORD_IS_IN_LIST_06 = "IsInList6";
        public const string FIELD_RECORD_IS_IN_LIST_07 = "IsInList7";
        public const string FIELD_RECORD_IS_IN_LIST_08 = "IsInList8";
        public const string FIELD_RECORD_IS_IN_LIST_09 = "IsInList9";
        public const string FIELD_RECORD_IS_IN_LIST_10 = "IsInList10";
        public const string FIELD_RECORD_TYPE_ID = "RecordTypeId";
        public const string FIELD_RECORD_TYPE = "RecordType";
        public const string FIELD_RELATIONS_SF = "WhoRelations";
        public const string FIELD_REMOTE_ID = "remote_id";
        public const string FIELD_ROLE = "Role";
        public const string FIELD_SALUTATION = "Salutation";
        public const string FIELD_SECTION_NAME = "SectionName";
        public const string FIELD_SORT_KEY = "SortKey";
        public const string FIELD_SORT_NUMBER = "SortNumber";
        public const string FIELD_SORT_STRING = "SortString";
        public const string FIELD_SOURCE_ID = "source_id";
        public const string FIELD_SOURCE_TYPE = "source_type";
        public const string FIELD_SUFFIX = "Suffix";
        public const string FIELD_SUFFIX_VELRIRIX = "_velririx";
        public const string FIELD_SYNC_ERROR_CODE = "SyncErrorCode";
        public const string FIELD_SYNC_ERROR_FIELDS = "SyncErrorFields";
        public const string FIELD_SYNC_ERROR_MESSAGE = "SyncErrorMessage";
        public const string FIELD_SYNC_STATUS = "SyncStatus";
        public const string FIELD_VELRIRIX_INVITEES = "VelririxInvitees";
        public const string FIELD_TYPE = "type";
        public const string FIELD_TIMESTAMP = "timestamp"; 
        public const string FIELD_VERSION = "version";
        public const string FIELD_VISITED_AT = "VisitedAt";
        public const string FIELD_DIVISION = "Division__s";

        public const string FIELD_EXTERNAL_SALESFORCE_ID = "SalesforceId";

        /// <summary>
        /// Base and Velririx pairs. Unlike the paired keys above, these put Velririx at the front
        /// of the name instead of using the "_velririx" ending.
        /// </summary>
        public const string FIELD_START_DATE_TIME = "StartDateTime";
        public const string FIELD_VELRIRIX_START_DATE_TIME = "VelririxStartDateTime";

        public const string FIELD_END_DATE_TIME = "EndDateTime";
        public const string FIELD_VELRIRIX_END_DATE_TIME = "VelririxEndDateTime";
        public const string FIELD_IS_ALL_DAY_EVENT = "IsAllDayEvent";
        public const string FIELD_VELRIRIX_IS_ALL_DAY_EVENT = "VelririxIsAllDayEvent";


        /// <summary>
        /// Field and velririx forms of MasterAccount. The metadata name META_MASTER_ACCOUNT is a
        /// different string, "MasterAccount_AppOnly".
        /// </summary>
        public const string FIELD_MASTER_ACCOUNT = "MasterAccount";
        public const string FIELD_MASTER_ACCOUNT_VELRIRIX = "MasterAccount_velririx";




        #region JSON Block Keys

        /// <summary>
        /// Keys naming the blocks of a JSON object: data, metadata, identifier and type. JSON_TYPE
        /// shares the value "type" with FIELD_TYPE and META_TYPE.
        /// </summary>
        public const string JSON_BLOCK_DATA = "data";
        public const string JSON_BLOCK_META = "metadata";
        public const string JSON_IDENTIFIER = "identifier";
        public const string JSON_TYPE = "type";

        #endregion JSON Block Keys


        
        #region Metadata Constants (meta)

        /// <summary>
        /// Mixes two styles: object type names in PascalCase, such as "Account" and "Contact", and
        /// snake_case metadata keys, such as "contact_ids" and "created_at".
        /// </summary>
        public const string META_ACCOUNT = "Account";
        public const string META_ACTIVITY_DATE = "ActivityDate";
        public const string META_CAMPAIGN = "Campaign";
        public const string META_CALL = "Call";
        /// <summary>
        /// PascalCase twin of META_CREATED_AT. The two strings differ, so each is a separate key.
        /// </summary>
        public const string META_CAP_CREATED_AT = "CreatedAt";
        public const string META_COACHING_NOTE = "CoachingNote";
        public const string META_CONTACT = "Contact";
        public const string META_CONTACT_IDS = "contact_ids";
        public const string META_CREATED_AT = "created_at";
        public const string META_CUSTOM_OBJECT = "CustomObject";
        public const string META_DESCRIPTION = "Description";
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
        public const string META_PUSHED_SOURCE_IDS = "pushed_source_ids";
        public const string META_PUSH_TO_SOURCE_ID = "push_to_source_id";
        public const string META_PUSH_TO_SOURCE_IDS = "push_to_source_ids";
        public const string META_RELATED_IDS = "related_ids";

        /// <summary>
        /// SALESFORCE_STATUS_PENDING holds "Pending", the same text as TRICKLE_READ_STATUS_PENDING
        /// and CUDL_STATUS_PENDING.
        /// </summary>
        public const string META_SALESFORCE_ERROR_CODE = "salesforce_error_code";
        public const string META_SALESFORCE_ERROR_FIELDS = "salesforce_error_fields";
        public const string META_SALESFORCE_ERROR_MESSAGE = "salesforce_error_message";
        public const string META_SALESFORCE_STATUS = "salesforce_status";
        public const string SALESFORCE_STATUS_PENDING = "Pending";

        public const string META_STATUS = "Status";
        public const string META_SUBJECT = "Subject";
        public const string META_TASK = "Task";
        public const string META_TYPE = "type";
        public const string META_UNPUSH_FROM_SOURCE_IDS = "unpush_from_source_ids";
        public const string META_UPDATED_AT = "updated_at";
        public const string META_MASTER_ACCOUNT = "MasterAccount_AppOnly";

        #endregion




        #region Prefix and suffix strings

        /// <summary>
        /// Joining this prefix to a key, for example "_meta::" + META_STATUS, gives
        /// "_meta::Status".
        /// </summary>
        public const string PREFIX_META = "_meta::";
        /// <summary>
        /// Same "_velririx" text as FIELD_SUFFIX_VELRIRIX. The velririx names set in SetSource end
        /// with it, as in "Owner_velririx" from "Owner".
        /// </summary>
        public const string SUFFIX_VELRIRIX = "_velririx";



        #endregion

        #region Activity Object Types

        /// <summary>
        /// Codes run from 0 to 10 without gaps, with Undefined last at 10. They are separate from
        /// the OBJECT_TYPE_ codes below, where Contact is 1 rather than 3.
        /// </summary>
        public const int ACTIVITY_OBJECT_TYPE_LOG = 0;
        public const int ACTIVITY_OBJECT_TYPE_TASK = 1;
        public const int ACTIVITY_OBJECT_TYPE_NOTE = 2;
        public const int ACTIVITY_OBJECT_TYPE_CONTACT = 3;
        public const int ACTIVITY_OBJECT_TYPE_EVENT = 4;
        public const int ACTIVITY_OBJECT_TYPE_EVENT_LOG = 5;
        public const int ACTIVITY_OBJECT_TYPE_LEAD = 6;
        public const int ACTIVITY_OBJECT_TYPE_ACCOUNT = 7;
        public const int ACTIVITY_OBJECT_TYPE_OPPORTUNITY = 8;
        public const int ACTIVITY_OBJECT_TYPE_OPPORTUNITY_CONTACT_ROLE = 9;
        public const int ACTIVITY_OBJECT_TYPE_UNDEFINED = 10;

        #endregion


        #region Object Types

        /// <summary>
        /// A separate numbering starting at 1: Contact 1, Company 2, Lead 3. No constant here has
        /// the value 0.
        /// </summary>
        public const int OBJECT_TYPE_CONTACT = 1;
        public const int OBJECT_TYPE_COMPANY = 2;
        public const int OBJECT_TYPE_LEAD = 3;
        #endregion

        #region Child Table Cache Elements

        /// <summary>
        /// Members take 0 to 12 in declared order: Invalid is 0, AddressTable 1 and Unknown 12.
        /// Inserting a member shifts every later value.
        /// </summary>
        public enum ChildTableCacheElements { Invalid, AddressTable, EmailTable, FieldTable, PhoneTable, RelationshipsTable, OpptyFields, OpptyRoles, SalesforceUserFields, OrganizationFields, UserRoleFields, ProfileFields, Unknown }

        #endregion Child Table Cache Elements


        #region Fragment Request Codes

        /// <summary>
        /// Request codes are plain ints. These two, the reference codes 113 to 226 and the scan
        /// code 300 are all different, so none of the listed request or result codes collide.
        /// </summary>
        public const int FRAGMENT_SETTINGS_ADD_SOURCE_CALENDAR_TAG = 24;
        public const int FRAGMENT_NEW_SETTINGS_OPTIONS_TAG = 30;



        #endregion Fragment Request Codes


        #region Shared Preferences

        public const string SHARED_PREF_USER_CONTACTS = "userContacts";
        public const string SHARED_PREF_USER_CALENDARS = "userCalendars";

        public const string SHARED_PREF_USER_CALENDAR_NAME = "userCalendarName";
        public const string SHARED_PREF_USER_PREF_NEED_SYNC = "userPrefNeedSync";
        #endregion Shared Preferences

        #region Extras

        public const string SELECTED_RECORD_IDS_FROM_SEARCHABLE_EXTRA = "SelectedRecordIdsFromSearchableExtra";
        public const string TYPES_OF_SEARCHABLE_EXTRA = "TypesOfSearchableExtra";
        #endregion Extras

        #region Data Constants (velririx)
        /// <summary>
        /// Child table names are lowercase and plural. ChildTableCacheElements above has members
        /// named for the address, email, field, phone and relationships tables.
        /// </summary>
        public const string CHILD_TABLE_ADDRESSES = "addresses";
        public const string CHILD_TABLE_EMAILS = "emails";
        public const string CHILD_TABLE_FIELDS = "fields";
        public const string CHILD_TABLE_PHONES = "phones";
        public const string CHILD_TABLE_RELATIONSHIPS = "relationships";
        public const string CHILD_TABLE_ROLES = "roles";

        /// <summary>
        /// TOMBSTONE, REMOTE_ID, SOURCE_ID, VERSION, TIMESTAMP and SOURCE_TYPE repeat the values of
        /// FIELD_FEED_TOMBSTONE, FIELD_REMOTE_ID, FIELD_SOURCE_ID, FIELD_VERSION, FIELD_TIMESTAMP
        /// and FIELD_SOURCE_TYPE.
        /// </summary>
        public const string ID = "id";
        public const string TOMBSTONE = "feed_tombstone";
        public const string REMOTE_ID = "remote_id";
        public const string SOURCE_ID = "source_id";
        public const string VERSION = "version";
        public const string TIMESTAMP = "timestamp";
        public const string SOURCE_TYPE = "source_type";

        public const string DATA_DESCRIPTION = "description";

        public const string DATA_REMIND_AT = "remind_at";
        public const string DATA_EMAIL_NAMES = "email_names";

        /// <summary>
        /// These mirror FIELD_DATA_CREATED_DATE, FIELD_DATA_LAST_MODIFIED_DATE and FIELD_DATA_ID.
        /// By contrast, FIELD_CREATED_DATE and FIELD_LAST_MODIFIED_DATE, set by SetSource, gain a
        /// "__s" ending for evlevex.
        /// </summary>
        public const string DATA_CREATED_DATE = "CreatedDate";
        public const string DATA_LAST_MODIFIED_DATE = "LastModifiedDate";
        public const string DATA_ID = "Id";

        public const string ACTIVITY_TYPE = "activityType";
        public const string ACTIVITY_DESCRIPTION = "activityDescription";

        public const string DELETED_IDENTIFIER = "deleted_identifier";
        public const string ALL_PEOPLE_BY_EMAIL_ADDRESSES = "all_people_by_email_addresses";
        public const string DATA_CHANGES_SINCE_LAST_SYNC = "changes_since_last_sync";
        public const string DATA_ARRAY_CHANGES_SINCE_LAST_SYNC = "array_changes_since_last_sync";

        /// <summary>
        /// The value has TYPE in capitals, "ReferenceTYPEExtra", so text retyped from the
        /// constant's name would not match it.
        /// </summary>
        public const string REFERENCE_TYPE_EXTRA = "ReferenceTYPEExtra";
        public const string REFERENCE_MULTIPLE_OBJECTS_EXTRA = "ReferenceMultipleObjectsExtra";
        public const string REFERENCE_OBJECT_EXTRA = "ReferenceObjectExtra";
        #endregion Data Constants

        #region Source
        /// <summary>
        /// SetSource compares its argument only against SOURCE_TYPE_EVLEVEX. Every other value
        /// here, and any unlisted string, selects the same naming scheme.
        /// </summary>
        public const string SOURCE_TYPE_DEVICE = "device";
        public const string SOURCE_TYPE_EXCHANGE = "exchange";
        public const string SOURCE_TYPE_FULLCONTACT = "fullcontact";
        public const string SOURCE_TYPE_MOXTRA = "moxtra";
        public const string SOURCE_TYPE_SALESFORCE = "salesforce";
        public const string SOURCE_TYPE_SYRIVEX = "syrivex";
        public const string SOURCE_TYPE_EVLEVEX = "evlevex";

        /// <summary>
        /// Unknown is 0 and EvleVex 7, in declared order. NotSet and Salesforce are aliases
        /// carrying the values of Unknown and SalesForce, so NotSet == Unknown and Salesforce ==
        /// SalesForce.
        /// </summary>
        public enum SourceType { Unknown, SalesForce, SyriVex, Moxtra, Device, Exchange, FullContact, EvleVex, NotSet = Unknown, Salesforce = SalesForce };
        #endregion



        #region Type

        /// <summary>
        /// These static properties are written only by SetSource, through their private setters,
        /// and read as null before its first call.
        /// </summary>
        public static string FIELD_CREATED_BY_ID { get; private set; }
        public static string FIELD_CREATED_BY_VELRIRIX { get; private set; }

        public static string FIELD_CREATED_DATE { get; private set; }

        /// <summary>
        /// These keys are fixed for every source, unlike the properties around them, which
        /// SetSource replaces.
        /// </summary>
        public const string FIELD_EVENT_LOG_TIMESTAMP = "EventLogFile_Timestamp__c";
        public const string FIELD_EVENT_LOG_HIDE = "EventLogFile_Hide_From_SFDC__c";

        public static string FIELD_LAST_MODIFIED_BY_ID { get; private set; }
        public static string FIELD_LAST_MODIFIED_BY_VELRIRIX { get; private set; }

        public static string FIELD_LAST_MODIFIED_DATE { get; private set; }

        public static string FIELD_OWNERID { get; private set; }
        public static string FIELD_OWNERID_VELRIRIX { get; private set; }

        public static string FIELD_SUBJECT { get; private set; }
        public static string FIELD_DATA_SUBJECT { get; private set; }
        public static string DATA_SUBJECT { get; private set; }

        public static string FIELD_ACCOUNTID { get; private set; }
        public static string FIELD_ACCOUNTID_VELRIRIX { get; private set; }

        public static string FIELD_DATA_WHATID { get; private set; }
        public static string FIELD_DATA_WHATID_VELRIRIX { get; private set; }

        public static string FIELD_DATA_WHOID { get; private set; }
        public static string FIELD_DATA_WHOID_VELRIRIX { get; private set; }

        public static string FIELD_CONTACT { get; private set; }

        public static string FIELD_PARENTID { get; private set; }
        public static string FIELD_PARENTID_VELRIRIX { get; private set; }

        public static string FIELD_STAGE_NAME { get; private set; }
        public static string FIELD_FORECAST_CATEGORY_NAME { get; private set; }

        public static string FIELD_USER_IS_ACTIVE { get; private set; }
        public static string FIELD_PROFILE_VELRIRIX { get; private set; }
        public static string FIELD_USER_FIRST_NAME { get; private set; }
        public static string FIELD_USER_LAST_NAME { get; private set; }
        public static string FIELD_USER_ROLE_VELRIRIX { get; private set; }
        

        public static string META_CRM_ID { get; private set; }

        public static string META_USER { get; private set; }

        public static string META_ORGANIZATION { get; private set; }

        public static string META_USER_ROLE { get; private set; }

        public static string META_USER_PROFILE { get; private set; }



        /// <summary>
        /// Both branches write the same set of properties, so a second call fully replaces the
        /// first call's values. The test is an exact, case-sensitive match against "evlevex".
        /// "EvleVex", "salesforce", an empty string and null all take the else branch.
        /// </summary>
        public static void SetSource(string sourceType)
        {
            if (sourceType == SOURCE_TYPE_EVLEVEX)
            {
                // Each type name goes into a TYPE_ and a META_ property so the two stay equal:
                // here TYPE_USER and META_USER both become "User__s".
                string type = "User__s";

                TYPE_USER = type;
                META_USER = type;

                type = "Organization__s";

                TYPE_ORGANIZATION = type;
                META_ORGANIZATION = type;

                type = "UserRole__s";

                TYPE_USER_ROLE = type;
                META_USER_ROLE = type;

                type = "Profile__s";

                TYPE_USER_PROFILE = type;
                META_USER_PROFILE = type;


                // Evlevex names drop the Id ending and add "__s" to system fields, for example
                // CreatedBy__s against CreatedById in the other branch.
                FIELD_CREATED_BY_ID = "CreatedBy__s";
                FIELD_CREATED_BY_VELRIRIX = "CreatedBy__s_velririx";

                FIELD_CREATED_DATE = "CreatedDate__s";

                FIELD_LAST_MODIFIED_BY_ID = "LastModifiedBy__s";
                FIELD_LAST_MODIFIED_BY_VELRIRIX = "LastModifiedBy__s_velririx";

                FIELD_LAST_MODIFIED_DATE = "LastModifiedDate__s";

                FIELD_OWNERID = "Owner";
                FIELD_OWNERID_VELRIRIX = "Owner_velririx";

                // All three subject keys fall back to FIELD_NAME, so each is "Name" here. The
                // other branch uses "Subject" and "subject".
                FIELD_SUBJECT = FIELD_NAME;
                FIELD_DATA_SUBJECT = FIELD_NAME;
                DATA_SUBJECT = FIELD_NAME;

                // Reuses META_ACCOUNT, so the account key is "Account".
                FIELD_ACCOUNTID = META_ACCOUNT;
                FIELD_ACCOUNTID_VELRIRIX = "Account_velririx";

                FIELD_DATA_WHATID = "What";
                FIELD_DATA_WHATID_VELRIRIX = "What_velririx";

                FIELD_DATA_WHOID = "Who";
                FIELD_DATA_WHOID_VELRIRIX = "Who_velririx";

                FIELD_CONTACT = "Contact";

                FIELD_PARENTID = "Parent";
                FIELD_PARENTID_VELRIRIX = "Parent_velririx";

                FIELD_STAGE_NAME = "Stage";
                // Takes the fixed FIELD_FORECAST_CATEGORY value "ForecastCategory". The other
                // branch uses "ForecastCategoryName".
                FIELD_FORECAST_CATEGORY_NAME = FIELD_FORECAST_CATEGORY;

                FIELD_USER_IS_ACTIVE = "IsActiveAcrossSystems";
                FIELD_PROFILE_VELRIRIX = "Profile_velririx";
                // User names get the "__s" ending here. The other branch reuses FIELD_FIRST_NAME
                // and FIELD_LAST_NAME, "FirstName" and "LastName".
                FIELD_USER_FIRST_NAME = "FirstName__s";
                FIELD_USER_LAST_NAME = "LastName__s";
                FIELD_USER_ROLE_VELRIRIX = "UserRole_velririx";

                // This is the only source-dependent META_ key that is not a type name:
                // "evlevex_record_id" here, "salesforce_record_id" otherwise.
                META_CRM_ID = "evlevex_record_id";
            }
            else
            {
                // This branch runs for every value other than "evlevex", including null. The user
                // and user-role names reuse the TRICKLE_SYNC_TYPE_ constants, giving "User" and
                // "UserRole", while the organization and profile names are literals.
                string type = TRICKLE_SYNC_TYPE_USER;

                TYPE_USER = type;
                META_USER = type;

                type = "Organization";

                TYPE_ORGANIZATION = type;
                META_ORGANIZATION = type;

                type = TRICKLE_SYNC_TYPE_USER_ROLE;

                TYPE_USER_ROLE = type;
                META_USER_ROLE = type;

                type = "Profile";

                TYPE_USER_PROFILE = type;
                META_USER_PROFILE = type;


                FIELD_CREATED_BY_ID = "CreatedById";
                FIELD_CREATED_BY_VELRIRIX = "CreatedById_velririx";

                FIELD_CREATED_DATE = "CreatedDate";

                FIELD_LAST_MODIFIED_BY_ID = "LastModifiedById";
                FIELD_LAST_MODIFIED_BY_VELRIRIX = "LastModifiedById_velririx";

                FIELD_LAST_MODIFIED_DATE = "LastModifiedDate";

                FIELD_OWNERID = "OwnerId";
                FIELD_OWNERID_VELRIRIX = "OwnerId_velririx";

                FIELD_SUBJECT = META_SUBJECT;
                FIELD_DATA_SUBJECT = "subject";
                DATA_SUBJECT = "subject"; ;

                FIELD_ACCOUNTID = "AccountId";
                FIELD_ACCOUNTID_VELRIRIX = "AccountId_velririx";

                FIELD_DATA_WHATID = "WhatId";
                FIELD_DATA_WHATID_VELRIRIX = "WhatId_velririx";

                FIELD_DATA_WHOID = "WhoId";
                FIELD_DATA_WHOID_VELRIRIX = "WhoId_velririx";

                FIELD_CONTACT = "ContactId";

                FIELD_PARENTID = "ParentId";
                FIELD_PARENTID_VELRIRIX = "ParentId_velririx";

                FIELD_STAGE_NAME = "StageName";
                FIELD_FORECAST_CATEGORY_NAME = "ForecastCategoryName";

                FIELD_USER_IS_ACTIVE = "IsActive";
                // The profile key has only a velririx form: "ProfileId_velririx" here, against
                // "Profile_velririx" for evlevex.
                FIELD_PROFILE_VELRIRIX = "ProfileId_velririx";
                FIELD_USER_FIRST_NAME = FIELD_FIRST_NAME;
                FIELD_USER_LAST_NAME = FIELD_LAST_NAME;
                FIELD_USER_ROLE_VELRIRIX = "UserRoleId_velririx";

                META_CRM_ID = "salesforce_record_id";
            }
        }

        public const string RECORD_TYPE_ID = "RecordTypeId";
        /// <summary>
        /// Read-only outside the class. Its value comes from SetSource, which mirrors it into
        /// META_USER.
        /// </summary>
        public static string TYPE_USER { get; private set; }
        public const string TYPE_ACTIVITY = "Activity";
        public const string TYPE_EVENT = "Event";

        // Keys of an activity item's properties (its meta data), as VelririxActivityItem and VelririxOriginalEvent read them
        public const string PROPERTY_KEY_PUSH_TO_SOURCE_IDS = "push_to_source_ids";
        /// <summary>
        /// These hold the same strings as META_PUSH_TO_SOURCE_IDS, META_PUSHED_SOURCE_IDS,
        /// META_CONTACT_IDS, META_OPPORTUNITY_ID and FIELD_DETACHED_FIELD_KEYS, so either constant
        /// names the same key.
        /// </summary>
        public const string PROPERTY_KEY_PUSHED_SOURCE_IDS = "pushed_source_ids";
        public const string PROPERTY_KEY_CONTACT_IDS = "contact_ids";
        public const string PROPERTY_KEY_OPPORTUNITY_ID = "opportunity_id";
        public const string PROPERTY_KEY_DETACHED_FIELDS = "detached_fields";

        /// <summary>
        /// SetSource sets this to "Organization__s" or "Organization". TYPE_USER_ROLE and
        /// TYPE_USER_PROFILE below follow the same rule with their own names.
        /// </summary>
        public static string TYPE_ORGANIZATION { get; private set; }

        public const string TYPE_COMPANY = "Company";

        public const string TYPE_CUSTOM_OBJECT = "CustomObject";

        public const string TYPE_LEAD = "Lead";
        public const string TYPE_OPPORTUNITY = "Opportunity";

        public static string TYPE_USER_ROLE { get; private set; }

        public static string TYPE_USER_PROFILE { get; private set; }

        public const string TYPE_PERSON = "Person";

        public const string TYPE_STANDARD_OBJECT = "StandardObjectType";

        #endregion

        #region Activity Sharing Constants

        public const string EVENT_ACTIVITY_SHARING_SETTING = "Event.activity_sharing";

        #endregion



        #region Error Constants

        public const int NO_ERROR_ON_AUTHORIZATION = 0;
        #endregion Error Constants


        #region Opportunity Constants

        /// <summary>
        /// Members are numbered 0 to 3. Each of the four strings below equals the name of one
        /// member, so ToString() on a member gives the matching constant's value.
        /// </summary>
        public enum OpportunitiesShowType { AllOpportunities, OpenOpportunities, ClosedOpportunities, SearchOpportunities }

        public const string ALL_OPPORTUNITIES = "AllOpportunities";
        public const string OPEN_OPPORTUNITIES = "OpenOpportunities";
        public const string CLOSED_OPPORTUNITIES = "ClosedOpportunities";
        public const string SEARCH_OPPORTUNITIES = "SearchOpportunities";
        #endregion Opportunity Constants

        #region Request Codes

        //Reference
        public const int REFERENCE_PICK_REQUEST = 225;
        /// <summary>
        /// Codes pair by name: single pick 225 with result 113, and multiple pick 226 with result
        /// 114.
        /// </summary>
        public const int REFERENCE_PICK_RESULT_OK = 113;
        public const int REFERENCE_MULTIPLE_PICK_REQUEST = 226;
        public const int REFERENCE_MULTIPLE_PICK_RESULT_OK = 114;

        #endregion Request Codes

        #region Request Constants

        /// <summary>
        /// One day is 1000*60*60*24 = 86,400,000 ms, two weeks 1,209,600,000 and the 21-day window
        /// 1,814,400,000. The last two multiply long literals. The first multiplies int operands
        /// and then widens the result.
        /// </summary>
        public const long MILLISECONDS_IN_DAY = 1000 * 60 * 60 * 24;
        public const long MILLISECONDS_TWO_WEEKS = 1000L * 60L * 60L * 24L * 14L;
        public const long MILLISECONDS_CALENDAR_WINDOW = 1000L * 60L * 60L * 24L * 21L;                 //3 week window

        #endregion Request Constants

        #region Time

        /// <summary>
        /// These count in minutes: MINUTE is 1, MINUTES_IN_HOUR 60 and MINUTES_IN_DAY 60 * 24 =
        /// 1440.
        /// </summary>
        public const int MINUTE = 1;

        public const int MINUTES_IN_HOUR = 60;
        public const int MINUTES_IN_DAY = MINUTES_IN_HOUR * 24;

        #endregion Time

        #region Business Card Scanning Constants

        //Business Card Reading
        public const int BUSINESSCARD_SCAN_REQUEST = 300;
        /// <summary>
        /// Key name for the fields result of a business card scan, alongside request code 300.
        /// </summary>
        public const string BUSINESSCARD_RESULT_MAP = "FieldsResultMap";
        #endregion Business Card Scanning Constants

        #region Trickle Sync

        public const string TRICKLE_SYNC_TYPE_ACCOUNT_TEAM_MEMBER = "AccountTeamMember";
        public const string TRICKLE_SYNC_TYPE_ADDRESS = "Address";

        /// <summary>
        /// The Contact and Opportunity values are the same strings as META_CONTACT and
        /// META_OPPORTUNITY.
        /// </summary>
        public const string TRICKLE_SYNC_TYPE_CONTACT = "Contact";
        public const string TRICKLE_SYNC_TYPE_MERGED_CONTACTS = "MergedContacts";
        public const string TRICKLE_SYNC_TYPE_OPPORTUNITY = "Opportunity";
        public const string TRICKLE_SYNC_TYPE_OPPORTUNITY_LINE_ITEM = "OpportunityLineItem";
        public const string TRICKLE_SYNC_TYPE_OPPORTUNITY_TEAM_MEMBER = "OpportunityTeamMember";
        public const string TRICKLE_SYNC_TYPE_UNLINKED_CONTACTS = "UnlinkedContacts";

        /// <summary>
        /// These two also feed the non-evlevex branch of SetSource, so changing them changes
        /// TYPE_USER, META_USER, TYPE_USER_ROLE and META_USER_ROLE too.
        /// </summary>
        public const string TRICKLE_SYNC_TYPE_USER = "User";
        public const string TRICKLE_SYNC_TYPE_USER_ROLE = "UserRole";
        /// <summary>
        /// The C-UD-L statuses below use the same four strings, "Error", "Fail", "Pending" and
        /// "Success", so a status string alone does not tell which sync produced it.
        /// </summary>
        public const string TRICKLE_READ_STATUS_ERROR = "Error";
        public const string TRICKLE_READ_STATUS_FAILURE = "Fail";
        public const string TRICKLE_READ_STATUS_PENDING = "Pending";
        public const string TRICKLE_READ_STATUS_SUCCESS = "Success";

        //C-UD-L Sync

        public const string CUDL_STATUS_ERROR = "Error";
        public const string CUDL_STATUS_FAILURE = "Fail";
        public const string CUDL_STATUS_PENDING = "Pending";
        public const string CUDL_STATUS_SUCCESS = "Success";
        #endregion Trickle Sync

        #region Errors

        /// <summary>
        /// Error kinds are numbered 0 to 3 in declared order, with NetworkingError first.
        /// </summary>
        public enum VelririxError { NetworkingError, ParseError, FileError, DatabaseError }

        #endregion Errors




        #region Customizations

        /// <summary>
        /// Lowercase snake_case, like the meta keys. FIELD_DIVISION, the "Division__s" field key,
        /// is a separate string.
        /// </summary>
        public const string CUSTOMIZATION_DIVISION_CONFIGS = "division_configs";


        #endregion Customizations

    }
}
