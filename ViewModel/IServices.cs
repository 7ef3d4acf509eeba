using Shared;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.Model;

namespace ViewModel
{
    /// <summary>
    /// Receives DataModifiedEvent notifications while observation is switched on through Observe.
    /// </summary>
    public interface IDataObserver
    {
        /// <summary>
        /// whether to observe for data modified events
        /// </summary>
        /// <param name="observe"></param>
        void Observe(bool observe);

        void DataModified(DataModifiedEvent modifiedEvent);
    }

    /// <summary>
    /// Interface for list view items.
    /// </summary>
    public interface IListViewItem
    {
        bool IsSelected { get; set; }

        string SearchBasedOn { get; }
    }

    public interface INavigationActionsProvider
    {
        NavigationPaneVm NavigationPaneVm { get; }
    }

    public interface INotificationObserver
    {
        /// <summary>
        /// whether to observe for data modified events
        /// </summary>
        /// <param name="observe"></param>
        void Observe(bool observe);

        void NotificationDataModified(NotificationModifiedEvent modifiedEvent);
    }

    public interface IRecordViewedObserver
    {
        /// <summary>
        /// whether to observe record viewed events
        /// </summary>
        /// <param name="observe"></param>
        void ObserveRecordViewed(bool observe);

        void RecordViewed(RecordViewedEvent recordViewedEvent);
    }

    /// <summary>
    /// Stack of view models for navigation. Push, Pop and Top work on objects, so entries are not
    /// restricted to one view model type.
    /// </summary>
    public interface IViewModelStack
    {
        void Push(object vm);

        object Pop(bool success = false);

        object Top { get; }

        bool IsEditing { get; }

        bool CanNavigateBack { get; }

        NavigationPaneVm NavigationPaneVm { get; }

        Shared.Salesflow.SalesflowContext CurrentSalesflowContext { get; set; }

        Shared.Salesflow.SalesflowContext ActionSalesflowContext { get; set; }
    }
}
