/*
 * Holds the keys a master event stores: its original's source type and id, and the log, task and
 * note id lists that match IVelririxMasterActivityItem's methods.
 */
namespace Shared.Models.ActivityItem
{
    public static class VelririxMasterEventConstants
    {
        public const string ORIGINAL_SOURCE_TYPE = "original_source_type";
        public const string ORIGINAL_ID = "original_id";
        public const string LOG_IDS = "log_ids";
        public const string FOLLOW_UP_TASK_IDS = "follow_up_task_ids";
        public const string NOTE_IDS = "note_ids";
    }
}
