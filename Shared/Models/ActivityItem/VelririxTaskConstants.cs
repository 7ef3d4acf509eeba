namespace Shared.Models.ActivityItem
{
    public static class VelririxTaskConstants
    {
        /// <summary>
        /// "Priority" and "priority" differ only by case, as do "DueAt" and "due_at" in their own
        /// spellings. Each is a separate key.
        /// </summary>
        public const string DATA_CAP_PRIORITY = "Priority";

        //a normal priority key 
        public const string DATA_PRIORITY = "priority";

        //the dates (also Activity Date: See VelririxLog.cs)
        public const string DATA_DUE_AT = "due_at";
        public const string DATA_CAP_DUE_AT = "DueAt";

        //boolean whether it's marked complete or not
        public const string DATA_COMPLETED = "completed";
        public const string DATA_ACTIVITY_DATE = "ActivityDate";

        //boolean whether it's closed
        public const string DATA_IS_CLOSED = "IsClosed";
        public const string DATA_STATUS = "Status";
        public const string FIELD_DESCRIPTION = "Description";
        /// <summary>
        /// Contains a space, unlike every other key here.
        /// </summary>
        public const string FIELD_DUE_DATE = "Due Date";
    }
}
