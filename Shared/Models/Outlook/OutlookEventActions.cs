namespace Shared.Models.Outlook
{
    /// <summary>
    /// Actions allowed on Outlook Events.
    /// </summary>
    public enum OutlookEventActions
    {
        CreateInCrm = 0,
        PushToCrm = 1,
        View = 2,

        /// <summary>
        /// Aliases share values, so ToString may return any alias name.
        /// </summary>
        CREATE_NEW = CreateInCrm,
        Create = CreateInCrm,
        UPDATE_EXISTING = PushToCrm,
        SyncToCrm = PushToCrm,
    }
}
