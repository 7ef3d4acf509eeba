/*
 * Event editor for syncing an Outlook event to the CRM. It always passes crmViewOverride as true,
 * sets a sync header, and keeps the record type at the user's choice or the default.
 */
using System.Windows;
using Shared;
using Shared.Salesflow;
using ViewModel.Models.ActivityItems;

namespace ViewModel.Edit
{
    public class EventOutlookToCrmSyncView : EventEditVm
    {
        public EventOutlookToCrmSyncView(Event @event, Event initialEvent, IViewModelStack viewModelStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions)
            : base(@event, initialEvent, viewModelStack, previousContext, serviceInteractions, true)
        {
            Header = Application.Current.Resources["StrSyncToCrm"]?.ToString();
        }

        // cannot change record type for EventOutlookToCrmSyncView
        protected override void SetRecordType()
        {
            SetUserSelectedOrDefaultRecordType();
        }
    }
}
