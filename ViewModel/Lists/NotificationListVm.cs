/*
 * Shows notifications as a list grouped by Group and ordered newest first, and keeps it in step
 * with app events. Init must run first: it creates the logger, then on the UI dispatcher loads and
 * maps the items, builds the view and subscribes through Observe. Later NotificationModifiedEvent
 * events are mapped on a background task, and the resulting removals and additions are applied on
 * the dispatcher. Selecting an item marks it read and opens either the related record's detail or
 * an activity detail. Dispose ends the event subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Shared;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Notification;
using Shared.Repos;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using ViewModel.Lists.ListItems;
using ViewModel.Models.ActivityItems;
using Task = System.Threading.Tasks.Task;

namespace ViewModel.Lists
{
    public class NotificationListVm : SalesflowAwareVm, IDisposable, INotificationObserver
    {
        /// <summary>
        /// Starts as a view over an empty list, so bindings have a value before Init replaces it.
        /// </summary>
        private ICollectionView _groupedItems = CollectionViewSource.GetDefaultView(new CxObservableList<NotificationListItemVm>());

        private IDisposable _dataObserver;

        /// <summary>
        /// A new context is built on every read from the previous context and a fixed list of model
        /// types.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext =>
            new SalesflowContext(PreviousSalesflowContext, Mode.List, new List<string> {"Contact", "Lead", "Account", "Opportunity", "Task", "Note", "Log", "Event", "CustomObject"}, null);

        protected IVelririxLogger Logger { get; private set; }

        protected Dispatcher Dispatcher => Application.Current.Dispatcher;

        public CxObservableList<NotificationListItemVm> Items { get; set; }

        public ICollectionView GroupedItems
        {
            get { return _groupedItems; }
            set
            {
                if (Equals(value, _groupedItems)) return;
                _groupedItems = value;
                OnPropertyChanged();
            }
        }

        public NotificationListVm(IServiceInteractions serviceInterface, IViewModelStack viewModelStack, SalesflowContext previousSalesflowContext)
            : base(serviceInterface, viewModelStack, previousSalesflowContext)
        {
        }

        public async Task Init()
        {
            Logger = ServiceInterface.LogFactory.Create(this);

            // InvokeAsync with an async lambda returns a task of a task; the double await waits
            // until the inner work, including LoadItems, has finished.
            await await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                Items = await LoadItems();

                var view = CollectionViewSource.GetDefaultView(Items);
                view.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                view.SortDescriptions.Add(new SortDescription("TimeStamp", ListSortDirection.Descending));
                GroupedItems = view;

                // Subscribing only after Items is set means incoming events always have a list to
                // change.
                Observe(true);
            });
        }

        protected async Task<CxObservableList<NotificationListItemVm>> LoadItems()
        {
            var watch = Stopwatch.StartNew();
            var items = await ServiceInterface.NotificationProvider.List();
            Logger.Info($"Loading Notification Took {watch.ElapsedMilliseconds} ms", nameof(LoadItems));
            watch.Restart();

            var companyName = ServiceInterface.CustomizationsProvider.GetCompanyName();
            // The company name is read once and passed to every mapped item.
            var mappedItems = new CxObservableList<NotificationListItemVm>(from item in items select Map(item, companyName));

            Logger.Info($"Mapping Notification to List item Took {watch.ElapsedMilliseconds} ms", nameof(LoadItems));

            return mappedItems;
        }

        private NotificationListItemVm Map(NotificationItem notificationItem, string companyName)
        {
            // Only sync error items are mapped; any other notification type throws, and the
            // exception propagates out of the load or update that asked for it.
            switch (notificationItem)
            {
                case SyncErrorItem seItem:
                    return new SyncErrorListItemVm(ServiceInterface, seItem, companyName, OnSelected);
                default:
                    throw new NotImplementedException("Not implemented " + notificationItem.NotificationType);
            }
        }

        /// <summary>
        /// Marks the item read locally before calling the provider, so the flag is set even while
        /// the provider call is still running.
        /// </summary>
        private async void OnSelected(NotificationListItemVm item)
        {
            if (!item.IsRead)
            {
                item.IsRead = true;
                await ServiceInterface.NotificationProvider.MarkRead(item.Id);
            }
            switch (item.NotificationItem)
            {
                case SyncErrorItem seItem:
                {
                    // Task, Log, Note and Event errors open as activities; every other type is
                    // looked up as a record.
                    if (IsAmo(seItem))
                        await NavigateToAmoDetail(seItem);
                    else
                        await NavigateToActivityDetail(seItem.Id);
                    break;
                }
            }
        }

        private bool IsAmo(SyncErrorItem seItem)
        {
            switch (seItem.ErrorItemType)
            {
                case "Task":
                case "Log":
                case "Note":
                case "Event":
                    return false;
                default:
                    return true;
            }
        }

        private async Task NavigateToAmoDetail(SyncErrorItem seItem)
        {
            CruxObject amo = null;
            // Contact, Account and Lead share the contact repository; any unlisted type leaves amo
            // null, and nothing opens.
            switch (seItem.ErrorItemType)
            {
                case "Contact":
                case "Account":
                case "Lead":
                    amo = await ServiceInterface.AmoRuntime.ContactRepo.Get(seItem.Id);
                    break;
                case "Opportunity":
                    amo = await ServiceInterface.AmoRuntime.OpportunityRepo.Get(seItem.Id);
                    break;
                case "CustomObject":
                    amo = await ServiceInterface.AmoRuntime.CustomObjectRepo.Get(seItem.Id);
                    break;
            }
            if(amo != null)
            {
                ExecuteAction(
                    new VelririxAction.Builder()
                        .SetActionType("view")
                        .SetModelType(amo.ModelType)
                        .SetObject(amo)
                        .Build());
            }
        }

        protected async Task NavigateToActivityDetail(string id)
        {
            var activityItem = await ServiceInterface.RepoFactory.GetActivityItemRepository().GetByIdentifier(id);
            if (activityItem == null)
            {
                return;
            }

            // The activity type string picks the wrapper; an unmatched type leaves activity null,
            // and nothing is pushed.
            var type = ((VelririxActivityItem) activityItem).GetActivityItemType();
            IActivityItem activity = null;
            switch (type)
            {
                case "Note":
                    activity = new Note(ServiceInterface, activityItem as VelririxNote, new List<string>());
                    break;
                case "Task":
                    activity = new ViewModel.Models.ActivityItems.Task(ServiceInterface, activityItem as VelririxTask, new List<string>());
                    break;
                case "Log":
                    activity = new ViewModel.Models.ActivityItems.Log(ServiceInterface, activityItem as VelririxLog, new List<string>());
                    break;
                case "Event":
                    activity = new ViewModel.Models.ActivityItems.Event(ServiceInterface, activityItem as VelririxOriginalEvent, new List<string>());
                    break;
            }
            if (activity != null)
            {
                ActivityDetailVm nextActivity = (activity is ViewModel.Models.ActivityItems.Event) ?
                    new EventDetailVm(activity, ViewModelStack, CurrentSalesflowContext, ServiceInterface, false):
                    new ActivityDetailVm(activity, ViewModelStack, CurrentSalesflowContext, ServiceInterface);

                nextActivity.CreateView(null);
                // Closing the detail pops it from the stack and passes along whether the view
                // beneath needs a refresh.
                nextActivity.NotifyClose += async (requiresRefresh) =>
                {
                    ViewModelStack.Pop(requiresRefresh);
                };
                ViewModelStack.Push(nextActivity);
            }
        }

        public void Dispose()
        {
            Observe(false);
        }

        /// <summary>
        /// An existing subscription is disposed before a new one is made, so calling Observe(true)
        /// twice leaves only one handler.
        /// </summary>
        public void Observe(bool observe)
        {
            if (!observe)
            {
                _dataObserver?.Dispose();
            }
            else
            {
                _dataObserver?.Dispose();
                _dataObserver = ServiceInterface.AppEvents.Subscribe(Observer.Create((AppEventData e) =>
                {
                    switch (e)
                    {
                        case NotificationModifiedEvent notificationModifiedEvent:
                            NotificationDataModified(notificationModifiedEvent);
                            break;
                    }
                }));
            }
        }

        public void NotificationDataModified(NotificationModifiedEvent modifiedEvent)
        {
            // Only sync error changes that are not read-state changes are handled.
            var modifiedItems = modifiedEvent.ModifiedItems.Where(x => x.Type == "sync_error" && x.Modification != NotificationModifiedEvent.ModificationType.Read).ToArray();
            if (modifiedItems.Any())
            {
                // Mapping runs off the UI thread; the list itself is changed only inside the
                // dispatcher call.
                Task.Run(async () =>
                {
                    var additions = new CxObservableList<NotificationListItemVm>();
                    var company = ServiceInterface.CustomizationsProvider.GetCompanyName();
                    // Deleted entries are not mapped; every other modification produces a freshly
                    // mapped item.
                    foreach (var notificationModifiedItem in modifiedItems.Where(x => x.Modification != NotificationModifiedEvent.ModificationType.Deleted))
                    {
                        var item = Map(notificationModifiedItem.NotificationItem, company);
                        additions.Add(item);
                    }

                    await Dispatcher.InvokeAsync(async () =>
                    {
                        // Ids of every modification whose type is not the enum's default value are
                        // removed first, so an item that also appears in additions is replaced
                        // rather than duplicated.
                        var deletions = (from x in modifiedItems
                            where x.Modification != default(NotificationModifiedEvent.ModificationType)
                            select x.Id).Distinct().ToHashSet();
                        if (deletions.Any())
                        {
                            Items.RemoveAll(x => deletions.Contains(x.Id), false);
                        }
                        foreach (var item in additions)
                        {
                            Items.Add(item);
                        }

                        // Called once after all removals and additions rather than per change.
                        Items.Notify();
                    });
                });
            }
        }
    }
}
