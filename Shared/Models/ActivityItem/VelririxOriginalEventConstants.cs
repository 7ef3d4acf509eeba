/*
 * Holds the keys an original event uses to reach its master item and to record detached fields.
 */
namespace Shared.Models.ActivityItem
{
    public static class VelririxOriginalEventConstants
    {
        public const string MASTER_ITEM = "masterItem";
        public const string DETACHED_FIELD_KEYS = "detached_fields";
        /// <summary>
        /// This value itself starts with "Velririx", so any key scan by VELRIRIX_PREFIX also
        /// matches it.
        /// </summary>
        public const string IGNORES_SYRIVEX_COMPONENT = "VelririxIgnoresSyriVexComponent";

        //for things like VelririxSubject, VelririxStartAt, VelririxEndAt, VelririxDescription, VelririxUrl, VelririxLocation
        public const string VELRIRIX_PREFIX = "Velririx";
    }
}
