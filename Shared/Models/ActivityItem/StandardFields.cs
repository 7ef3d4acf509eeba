namespace Shared.Models.ActivityItem
{
    /// <summary>
    /// The event fields that an event made from Outlook fills, by the names VelririxCommonEventConstants gives them:
    /// Salesforce's standard fields and Velririx's own copies of them.
    /// </summary>
    public static class StandardFields
    {
        /// <summary>Salesforce's start.</summary>
        public const string StartDateTime = VelririxCommonEventConstants.START_AT_SF;

        /// <summary>Salesforce's end.</summary>
        public const string EndDateTime = VelririxCommonEventConstants.END_AT_SF;

        /// <summary>Salesforce's all-day flag.</summary>
        public const string IsAllDayEvent = VelririxCommonEventConstants.ALL_DAY_SF;

        /// <summary>Salesforce's description.</summary>
        public const string Description = VelririxCommonEventConstants.DESCRIPTION_SF;

        /// <summary>Salesforce's location.</summary>
        public const string Location = VelririxCommonEventConstants.LOCATION_SF;

        /// <summary>Velririx's start.</summary>
        public const string VelririxStartDateTime = VelririxCommonEventConstants.START_AT_VELRIRIX;

        /// <summary>Velririx's end.</summary>
        public const string VelririxEndDateTime = VelririxCommonEventConstants.END_AT_VELRIRIX;

        /// <summary>Velririx's all-day flag.</summary>
        public const string VelririxIsAllDayEvent = VelririxCommonEventConstants.ALL_DAY_VELRIRIX;

        /// <summary>Velririx's subject.</summary>
        public const string VelririxSubject = VelririxCommonEventConstants.SUBJECT_VELRIRIX;

        /// <summary>Velririx's description.</summary>
        public const string VelririxDescription = VelririxCommonEventConstants.DESCRIPTION_VELRIRIX;

        /// <summary>Velririx's location.</summary>
        public const string VelririxLocation = VelririxCommonEventConstants.LOCATION_VELRIRIX;

        /// <summary>The invitees as the local calendar has them.</summary>
        public const string LocalInvitees = VelririxCommonEventConstants.LOCAL_INVITEES;
    }
}
