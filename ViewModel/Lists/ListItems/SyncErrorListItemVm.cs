/*
 * A notification row for a failed sync. The title is a localized failure message formatted with
 * the company name. The subtitle shows the label of the failed item's type and the error title.
 * Rows are grouped by the day of the notification timestamp.
 */
using System.Windows;
using Shared;
using Shared.Notification;

namespace ViewModel.Lists.ListItems
{
    public class SyncErrorListItemVm : NotificationListItemVm
    {
        public SyncErrorListItemVm(IServiceInteractions serviceInterface, SyncErrorItem syncErrorItem, string companyName, System.Action<NotificationListItemVm> onSelected) : base(syncErrorItem, onSelected)
        {
            // If the resource is missing, the built-in English template is used; {0} receives
            // companyName in both cases.
            Title.Left = string.Format(
                Application.Current.Resources["StrSyncToSfFailed"]?.ToString() ??
                "Sync to {0} Failed", companyName);

            var group = Utils.MetadataTypeToLabel(syncErrorItem.ErrorItemType, serviceInterface);

            SubTitle.Left = group;
            SubTitle.Right = syncErrorItem.Title;
            // The format gives full weekday, day, month name and year in the current culture, so
            // errors from the same day share one group.
            Group = TimeStamp.ToString("dddd, dd MMMM yyyy");
        }
    }
}
