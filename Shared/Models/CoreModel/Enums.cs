namespace Shared.Models.CoreModel
{
    /// <summary>
    /// Holds RecordSyncStatus, which callers bring in with "using static".
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// 	An enum of possible record sync statuses. Used for Salesforce syncronization
        /// </summary>
        public enum RecordSyncStatus
        {
            /// <summary>
            /// 	Used to denote an invalid status
            /// </summary>
            Invalid = 0,

            /// <summary>
            /// 	Used to denote a successful status
            /// </summary>
            Success = 1,

            /// <summary>
            /// 	leaving this here for backwards compat - should that be shipped, this
            /// 	could be removed
            /// </summary>
            None = 2,

            /// <summary>
            /// 	Used to denote a pending status, meaning that the record has yet to be
            /// 	synced
            /// </summary>
            Pending = 3,

            /// <summary>
            /// 	Used to denote an error status, will be present for failed syncs
            /// </summary>
            Error = 4,

            /// <summary>
            /// 	Used to denote an unknown status, should be no occurrences
            /// </summary>
            Unknown = 5,

            // The states that the client window shows (009), each kept apart: the stored status is the name.
            Synced = 6,
            /// <summary>
            /// The values from here on are separate names. Renaming one changes what is stored, and
            /// code testing for a state must list every value it accepts.
            /// </summary>
            LocalChange = 7,
            Broken = 8,
            SyncError = 9,
            Sent = 10,
            Created = 11,
            Updated = 12,
            Local = 13,
            New = 14,
            /// <summary>
            /// NewV2 is its own state, so a check for New does not match it.
            /// </summary>
            NewV2 = 15,
            Pushing = 16,
            NA = 17,
            Deleted = 18,
            Deleting = 19,
        }
    }
}
