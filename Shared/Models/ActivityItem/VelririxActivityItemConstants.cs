/*
 * Collects the string keys used inside an activity item's JSON: the top-level block names "data"
 * and "metadata", per-item keys, metadata keys, data keys and sync-status keys. Code that reads
 * and writes an item's jData uses these constants so that both sides agree on spelling. Some keys
 * have two spellings, such as created_at and CreatedAt, so a reader has to handle the form the
 * source actually used.
 */
namespace Shared.Models.ActivityItem
{
    /// <summary>
    /// Top level blocks and keys inside a valid jData for an Activity Item (Event, Task, Log)
    /// </summary>
    public static class VelririxActivityItemConstants
    {
        public const string BLOCK_DATA = "data";
        public const string BLOCK_META = "metadata";
        public const string IDENTIFIER = "id";
        public const string TOMBSTONE = "feed_tombstone";
        public const string REMOTE_ID = "remote_id";
        public const string SOURCE_ID = "source_id";
        public const string VERSION = "version";
        public const string TIMESTAMP = "timestamp";
        public const string SOURCE_TYPE = "source_type";

        /// <summary>
        /// created_at is the UTC time when this was inserted/entered into the system
        /// </summary>
        public const string META_CREATED_AT = "created_at";
        /// <summary>
        /// Both created-at keys name the same timestamp. A JObject indexer matches property names
        /// case-sensitively, so a reader that tries only one of them misses the other.
        /// </summary>
        public const string META_CAP_CREATED_AT = "CreatedAt"; //salesforce does this. pay attention and handle this
        public const string META_UPDATED_AT = "updated_at";
        public const string META_CONTACT_IDS = "contact_ids";
        public const string META_RELATED_IDS = "related_ids";
        public const string META_OPPORTUNITY_ID = "opportunity_id";
        public const string META_IS_ACTIVITY = "is_activity";
        public const string META_MODIFIED_AT = "modified_at";
        public const string META_TYPE = "type";
        public const string META_MASTER_ID = "master_id";

        public const string DATA_DESCRIPTION = "description";
        public const string DATA_REMIND_AT = "remind_at";
        public const string DATA_EMAIL_NAMES = "email_names";
        /// <summary>
        /// DATA_ID is "Id" with a capital I, distinct from IDENTIFIER, which is "id"; the two must
        /// not be swapped.
        /// </summary>
        public const string DATA_ID = "Id"; //salesforce id
        public const string ACTIVITY_TYPE = "activityType";
        public const string ACTIVITY_DESCRIPTION = "activityDescription";
        public const string DELETED_IDENTIFIER = "deleted_identifier";
        /// <summary>
        /// There are three source-id lists: sources to push to, sources already pushed, and sources
        /// to unpush from.
        /// </summary>
        public const string META_PUSH_TO_SOURCE_IDS = "push_to_source_ids";
        public const string META_PUSHED_SOURCE_IDS = "pushed_source_ids";
        public const string META_UNPUSH_FROM_SOURCE_IDS = "unpush_from_source_ids";
        public const string ALL_PEOPLE_BY_EMAIL_ADDRESSES = "all_people_by_email_addresses";
        /// <summary>
        /// There are two change-tracking keys: one for plain changes and one for array changes
        /// since the last sync.
        /// </summary>
        public const string DATA_CHANGES_SINCE_LAST_SYNC = "changes_since_last_sync";
        public const string DATA_ARRAY_CHANGES_SINCE_LAST_SYNC = "array_changes_since_last_sync";

        //sync status fields.  notated like other meta fields even though calculated
        public const string META_SALESFORCE_STATUS = "salesforce_status";
        public const string META_SALESFORCE_ERROR_CODE = "salesforce_error_code";
        public const string META_SALESFORCE_ERROR_MESSAGE = "salesforce_error_message";
        public const string META_SALESFORCE_ERROR_FIELDS = "salesforce_error_fields";
        public const string META_SALESFORCE_ID = "salesforce_id";

        public const string META_TOMBSTONED_BY_CLIENT = "tombstoned_by_client";

        //values
        public const string SALESFORCE_STATUS_PENDING = "Pending";
    }
}
