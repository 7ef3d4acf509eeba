namespace Shared.Constants
{
    /// <summary>
    /// Salesforce field names, by object.
    /// </summary>
    public static class SalesforceFieldConstants
    {
        /// <summary>Fields of the Task object.</summary>
        public static class Task
        {
            /// <summary>
            /// A const alias, so VelririxTaskConstants.DATA_STATUS must itself stay a const.
            /// </summary>
            public const string StatusKey = Shared.Models.ActivityItem.VelririxTaskConstants.DATA_STATUS;
        }
    }
}
