namespace Shared.Models.Outlook
{
    /// <summary>
    /// Actions allowed on Outlook Events.
    /// </summary>
    public enum OutlookEventActions
    {
        CreateInCrm = 0,
        PushToCrm = 1,
    }
}
