/*
 * Holds the field keys for log items; "Description" is capitalized, unlike the lowercase
 * "description" key in VelririxActivityItemConstants.
 */
namespace Shared.Models.ActivityItem
{
    public static class VelririxLogConstants
    {
        public const string DATA_ACTIVITY_DATE = "ActivityDate";

        public const string FIELD_DESCRIPTION = "Description";
        public const string DATA_STATUS = "Status";
        public const string DATA_PRIORITY = "Priority";
    }
}
