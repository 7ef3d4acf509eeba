namespace Shared.Constants
{
    /// <summary>
    /// Salesforce object (sobject) type names.
    /// </summary>
    public static class SalesforceObjectTypes
    {
        /// <summary>
        /// Same string as SharedConstants.META_TASK.
        /// </summary>
        public const string Task = "Task";
    }
}
