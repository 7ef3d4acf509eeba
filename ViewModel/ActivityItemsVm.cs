/*
 * Presents tasks, logs and notes in a tabbed, searchable list and keeps that list in step with
 * repository changes. All tabs share one ObservableCollection, AllActivityItems, and each tab
 * applies its own type predicate and a descending Timestamp sort, so adding or removing an item in
 * that collection is what updates the tabs. Items are loaded from the repository at construction
 * when requested, then patched incrementally by DataModified, which fetches new and updated
 * records on a worker thread and applies all collection changes back on the UI dispatcher. Search
 * text is throttled and applied as a subject filter to every tab, and detail or create screens are
 * pushed onto the shared view-model stack and popped when they signal close.
 */
using Shared;
using Shared.Constants;
using Shared.Data;
using Shared.Data.Repository;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.CoreModel;
using Shared.Salesflow;
using Shared.Salesflow.Context;
using Shared.Salesflow.Action;
using Shared.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ViewModel.Create;
using ViewModel.Models;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;
using ViewModel.Salesflow;
using Task = System.Threading.Tasks.Task;

namespace ViewModel
{
    public class ActivityItemsVm : RootListView, INavigationActionsProvider, ISalesflowPromptHolder
    {
        private readonly ActivityItemQueue _activityItemQueue;
        protected readonly ActivityItemRepository _activityItemRepository;
        private readonly IDialogService _dialogService;
        private readonly VelririxModelHandler _modelHandler;
        private readonly ViewModelMaker _viewModelMaker;
        private string _selectedFilterName;
        /// <summary>
        /// -1 means no tab is selected yet; the constructor moves it to 0 through a background
        /// dispatcher call.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Activity type strings accepted by AddActivityItemsIntoListView and DataModified;
        /// anything whose type is not listed is dropped before conversion. Subclasses may override
        /// the set.
        /// </summary>
        protected virtual string[] ListViewSupportedTypes { get; set; } = { "Task", "Log", "Note" };
        private TabItemVm<IActivityItem>[] _items;
        private SearchVm _search;
        private SalesflowPromptVm _salesflowPrompt;
        private SnackbarVm _snackbar;


        /// <summary>
        /// loadData starts the repository load and loadTabs builds the four tabs; when loadTabs is
        /// false, Items stays null here.
        /// </summary>
        public ActivityItemsVm(IServiceInteractions serviceInterface, IDialogService dialogService, IViewModelStack viewModelStack, SalesflowContext previousContext, bool loadTabs, bool loadData) : base(serviceInterface, viewModelStack, previousContext)
        {
            _modelHandler = new VelririxModelHandler(serviceInterface);
            _viewModelMaker = new ViewModelMaker(serviceInterface, viewModelStack, previousContext);
            
            _dialogService = dialogService;
            _activityItemRepository = serviceInterface.RepoFactory.GetActivityItemRepository();
            _activityItemQueue = serviceInterface.RepoFactory.GetActivityItemQueue();
            ShowDetailCommand = new RelayCommand(ShowDetail);
            CmdCreate = new RelayCommand(param =>
            {
                CreateActivity(param);
            });

            AllActivityItems = new System.Collections.ObjectModel.ObservableCollection<IActivityItem>();

            // Actions chosen in the prompt are executed through the inherited ExecuteAction with
            // no extra argument.
            SalesflowPrompt = new SalesflowPromptVm((action, context) =>
            {
                ExecuteAction(action, context, null);
            });
            
            Snackbar = new SnackbarVm();

            // The load is async void and is not awaited, so the constructor returns before items
            // arrive; the tabs built below see items as they are added to the shared collection.
            if (loadData)
            {
                ReloadAllActivityItemsFromRepoAsync();
            }
            
            if (loadTabs)
            {
                // Tab order matches Index 0 to 3, which SelectedIndex uses to look up
                // SelectedFilterName. All four tabs wrap the same AllActivityItems collection and
                // differ only in their type predicate.
                Items = new[]
                {
                    new TabItemVm<IActivityItem>(AllActivityItems,
                        new SortDescription("Timestamp", ListSortDirection.Descending),
                        item => item is ViewModel.Models.ActivityItems.Task || item is Log || item is Note, ShowDetail)
                    {
                        Name = GetLocalizedStr("Act_All"),
                        Index = 0,
                        NoItemText = Application.Current.Resources["StrNoItemFound"]?.ToString()
                    },
                    new TabItemVm<IActivityItem>(AllActivityItems,
                        new SortDescription("Timestamp", ListSortDirection.Descending),
                        item => item is Log, ShowDetail)
                    {
                        Name = GetLocalizedStr("Act_Logs"),
                        Index = 1,
                        NoItemText = Application.Current.Resources["StrNoLogFound"]?.ToString()
                    },
                    new TabItemVm<IActivityItem>(AllActivityItems,
                        new SortDescription("Timestamp", ListSortDirection.Descending),
                        item => item is Note, ShowDetail)
                    {
                        Name = GetLocalizedStr("Act_Notes"),
                        Index = 2,
                        NoItemText = Application.Current.Resources["StrNoNoteFound"]?.ToString()
                    },
                    new TabItemVm<IActivityItem>(AllActivityItems,
                        new SortDescription("Timestamp", ListSortDirection.Descending),
                        item => item is ViewModel.Models.ActivityItems.Task, ShowDetail)
                    {
                        Name = GetLocalizedStr("Act_Tasks"),
                        Index = 3,
                        NoItemText = Application.Current.Resources["StrNoTaskFound"]?.ToString()
                    }
                };
            }
            
            Search = new SearchVm
            {
                Placeholder = GetLocalizedStr("Act_SearchNotebook")
            };

            // Search changes are passed on only after 0.5 s without a new value, and are delivered
            // on the dispatcher so SearchInAllTabs touches the tabs on the UI thread.
            Search.SearchChange.Throttle(TimeSpan.FromSeconds(0.5)).ObserveOnDispatcher()
                .Subscribe(SearchInAllTabs);
            // Selecting tab 0 is queued at Background priority rather than set directly, so it
            // runs later on the UI thread; the setter also fills SelectedFilterName.
            Application.Current.Dispatcher?.InvokeAsync(() =>
            {
                SelectedIndex = 0;
            }, DispatcherPriority.Background);
        }

        public string SelectedFilterName
        {
            get => _selectedFilterName;
            set
            {
                if (_selectedFilterName == value) return;

                _selectedFilterName = value;
                OnPropertyChanged("SelectedFilterName");
            }
        }

        public SalesflowPromptVm SalesflowPrompt
        {
            get => _salesflowPrompt;
            set
            {
                if (Equals(value, _salesflowPrompt)) return;
                _salesflowPrompt = value;
                OnPropertyChanged("SalesflowPrompt");
            }
        }

        public SnackbarVm Snackbar
        {
            get => _snackbar;
            set
            {
                if (Equals(value, _snackbar)) return;
                _snackbar = value;
                OnPropertyChanged("Snackbar");
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if(value == _selectedIndex) return;
                _selectedIndex = value;
                
                // No tabs, a negative index or an index past the end gives a null name; e.g. index
                // 4 with four tabs gives null, while index 2 gives the Notes tab name.
                SelectedFilterName = Items == null || Items.Length <= _selectedIndex || _selectedIndex < 0 ? null : Items[_selectedIndex].Name;

                OnPropertyChanged("SelectedIndex");
            }
        }
        
        public TabItemVm<IActivityItem>[] Items
        {
            get => _items;
            set
            {
                if (Equals(value, _items)) return;
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<IActivityItem> AllActivityItems { get; set; }

        public RelayCommand ShowDetailCommand { get; set; }
        public RelayCommand CmdCreate { get; set; }

        public SearchVm Search
        {
            get => _search;
            set
            {
                if (value == _search) return;
                _search = value;
                OnPropertyChanged("Search");
            }
        }
        
        /// <summary>
        /// Built fresh on each read, in plan mode for the three list types and chained to the
        /// context this screen was opened from; ShowDetail passes it to detail screens.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => new SalesflowContext(PreviousSalesflowContext, Mode.Plan, new List<string>{"Task", 
            "Log", "Note"}, null);
        
        /// <summary>
        /// An empty action list leaves the prompt untouched; otherwise the prompt gets the actions
        /// and a title built from the model type and mode, and is shown.
        /// </summary>
        public void Prompt(SalesflowContext actionSalesflowContext, IEnumerable<SalesflowAction> actions, string modelType, Mode mode)
        {
            var sfActions = actions.ToList();
            if (!sfActions.Any())
                return;

            SalesflowPrompt.SetActions(sfActions);
            SalesflowPrompt.Title = SalesflowUtil.GetSalesflowPromptTitle(modelType, mode, ServiceInterface);
            SalesflowPrompt.ShowOptions = true;
        }
        
        public void Dismiss()
        {
            SalesflowPrompt.ShowOptions = false;
        }

        /// <summary>
        /// A null text is ignored, but an empty or blank text still runs and, since IndexOf with an
        /// empty string returns 0, matches every item with a non-empty subject. Items with a null
        /// or empty subject are hidden whenever a filter is applied.
        /// </summary>
        private void SearchInAllTabs(string searchText)
        {
            if (searchText == null)
            {
                return;
            }
            foreach (var tab in Items)
            {
                tab.Filter(item =>
                {
                    if (item is IActivityItem activityItem)
                    {
                        var subject = activityItem.GetVelririxActivityItem()?.GetSubject();
                        if (string.IsNullOrEmpty(subject))
                        {
                            return false;
                        }

                        // Case-insensitive substring match on the trimmed text, e.g. " call "
                        // matches the subject "Follow-up Call".
                        return subject.IndexOf(searchText.Trim(), StringComparison.InvariantCultureIgnoreCase) != -1;
                    }

                    return false;
                });
                // Signals the tab after refiltering, the same call made after the initial load.
                tab.NotifyItemsLoadingCompleted();
            }
        }

        /// <summary>
        /// Events open EventDetailVm and every other activity item opens ActivityDetailVm;
        /// parameters that are not IActivityItem are ignored.
        /// </summary>
        protected void ShowDetail(object param)
        {
            if (param is IActivityItem item)
            {
                ActivityDetailVm vm;
                if (item is ViewModel.Models.ActivityItems.Event)
                {
                    vm = new EventDetailVm(item, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
                }
                else
                {
                    vm = new ActivityDetailVm(item, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
                }
                vm.CreateView();
                // The close handler pops this screen and passes on whether the list underneath
                // needs refreshing.
                vm.NotifyClose += async (bool requiresRefresh) =>
                {
                    ViewModelStack.Pop(requiresRefresh);
                };
                ViewModelStack.Push(vm);
            }
        }

        /// <summary>
        /// param is the activity type string; null, empty or non-string parameters do nothing.
        /// Closing the create screen always pops with a false refresh flag.
        /// </summary>
        protected async void CreateActivity(object param)
        {
            if (string.IsNullOrEmpty(param as string))
            {
                return;
            }
            
            var type = param as string;
            var vm = await _viewModelMaker.CreateActivityObjectVm(type);
            vm.CreateView();
            vm.NotifyClose += b =>
            {
                ViewModelStack.Pop(false);
            };
            ViewModelStack.Push(vm);
        }

        /// <summary>
        /// Observation is switched off while the collection is cleared and refilled, and switched
        /// back on only after the tabs have been notified.
        /// </summary>
        private async void ReloadAllActivityItemsFromRepoAsync()
        {
            Observe(false);
            AllActivityItems.Clear();
            // A null result leaves the list empty but still notifies the tabs.
            var items = await _activityItemRepository.GetAll();
            if (items != null)
            {
                AddActivityItemsIntoListView(items);
            }

            OnLoadingComplete();
            Observe(true);
        }

        protected virtual void OnLoadingComplete()
        {
            if (Items == null)
            {
                return;
            }
            foreach (var tab in Items)
            {
                tab.NotifyItemsLoadingCompleted();
            }
        }

        /// <summary>
        /// Filters repository items before they reach the shared collection: unsupported types are
        /// skipped, calendar events must pass IsValidForCalendarAndFuzzyMatching, and every other
        /// item must report IsActivity. Survivors are converted to local models and appended, with
        /// no check for items already present.
        /// </summary>
        protected void AddActivityItemsIntoListView(VelririxActivityItem[] activityItems)
        {
            if (activityItems == null || !activityItems.Any())
            {
                return;
            }

            foreach (var activityItem in activityItems)
            {
                if (!ListViewSupportedTypes.Contains(activityItem.GetActivityItemType()))
                {
                    continue;
                }
                
                if (activityItem is VelririxCommonEvent calEvent)
                {
                    if (!calEvent.IsValidForCalendarAndFuzzyMatching())
                    {
                        continue;
                    }
                }
                else
                {
                    if (!activityItem.IsActivity())
                    {
                        continue;
                    }
                }

                var item = _modelHandler.ConvertToLocalModel(activityItem);
                // The cast relies on every converted supported type implementing IActivityItem.
                AllActivityItems.Add((IActivityItem) item);
            }
        }

        private string GetLocalizedStr(string key)
        {
            return Application.Current.Resources[key]?.ToString();
        }

        /// <summary>
        /// Refreshes the tabs only when no division context is set, or at least one changed item
        /// belongs to that division or has no division; e.g. with DivisionContext "East", a batch
        /// of only "West" items skips the refresh. With search text present, the filter is
        /// reapplied to all tabs after each tab's refresh.
        /// </summary>
        protected virtual void RefreshSearchResultsForChangedItems(List<VelririxActivityItem> changedItems)
        {
            var divisionContext = DivisionContext;
            if (Items != null &&
                changedItems.Any(x => string.IsNullOrEmpty(divisionContext) || x.GetDivision() == divisionContext || string.IsNullOrEmpty(x.GetDivision())))
            {
                foreach (var tab in Items)
                {
                    tab.Refresh();
                    if (!string.IsNullOrWhiteSpace(Search.SearchText))
                    {
                        SearchInAllTabs(Search.SearchText);
                    }
                }
            }
        }

        /// <summary>
        /// Virtual hook so subclasses can change how an item already in the list picks up
        /// repository changes.
        /// </summary>
        protected virtual async Task RefreshListViewItemAsync(IActivityItem listItem)
        {
            await listItem.RefreshAsync();
        }
        
        /// <summary>
        /// Works in three stages: keep only supported types and split ids by modification kind,
        /// fetch new and updated records on a thread-pool thread, then apply adds, updates and
        /// removals to AllActivityItems on the UI dispatcher. Ids whose record is not found are
        /// skipped.
        /// </summary>
        public override async void DataModified(DataModifiedEvent modifiedEvent)
        {
            var modifiedItems = modifiedEvent.ModifiedItems.Where(x => ListViewSupportedTypes.Contains(x.Type)).ToList();

            var changedIds = modifiedItems.Where(x => x.Modification == DataModifiedEvent.ModificationType.Update).Select(x => x.Id)
                .ToArray();
            var newIds = modifiedItems.Where(x => x.Modification == DataModifiedEvent.ModificationType.Create).Select(x => x.Id)
                .ToArray();
            var deletedIds = modifiedItems.Where(x => x.Modification == DataModifiedEvent.ModificationType.Delete).Select(x => x.Id)
                .ToArray();

            // Batches containing no supported types do nothing.
            if (modifiedItems.Count > 0)
            {
                await Task.Run(async () =>
                {
                    var newItems = new List<VelririxActivityItem>();

                    foreach (var newId in newIds)
                    {
                        var activity= await _activityItemRepository.GetByIdentifier(newId);
                        if (activity != null)
                        {
                            newItems.Add(activity);
                        }
                    }
                    var changedItems = new List<VelririxActivityItem>();

                    foreach (var changedId in changedIds)
                    {
                        var activity = await _activityItemRepository.GetByIdentifier(changedId);
                        if (activity != null)
                        {
                            changedItems.Add(activity);
                        }
                    }

                    // Collection changes are made on the dispatcher thread because the collection
                    // is bound to the tabs; the outer Task.Run completes once this work is queued,
                    // not when it finishes.
                    Application.Current.Dispatcher?.InvokeAsync(async () =>
                    {

                        AddActivityItemsIntoListView(newItems.ToArray());
                        foreach (var item in changedItems)
                        {
                            // An updated record that no longer counts as an activity is removed;
                            // if it was not in the list, Remove receives null and changes nothing.
                            if (!item.IsActivity())
                            {
                                var localActivity = AllActivityItems.FirstOrDefault(x => x.Id == item.GetIdentifier());
                                AllActivityItems.Remove(localActivity);
                            }
                            else
                            {
                                var localActivity = AllActivityItems.FirstOrDefault(x => x.Id == item.GetIdentifier());
                                // An updated record not yet shown, e.g. one that has just become
                                // an activity, is added through the same filters as new items.
                                if (localActivity == null)
                                {
                                    AddActivityItemsIntoListView(new []{item});
                                }
                                else
                                {
                                    await RefreshListViewItemAsync(localActivity);
                                }
                            }
                        }

                        // Deleted items are collected first and removed afterwards, because
                        // removing from AllActivityItems while enumerating it would throw.
                        // IsRemoved is set before each removal.
                        var deletedItems = new List<IActivityItem>();
                        foreach (var localActivity in AllActivityItems)
                        {
                            if (deletedIds.Contains(localActivity.Id))
                            {
                                localActivity.IsRemoved = true;
                                deletedItems.Add(localActivity);
                            }
                        }

                        foreach (var deletedItem in deletedItems)
                        {
                            AllActivityItems.Remove(deletedItem);
                        }
                        
                        // Only updated items decide whether the tabs are refreshed; new or deleted
                        // items on their own do not trigger it here.
                        RefreshSearchResultsForChangedItems(changedItems);
                    });
                });
            }
        }
    }
}
