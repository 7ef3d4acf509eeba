/*
 * Loads opportunities from the repository agent on a background task, keeps only those in the
 * current division, and shows them as three tabs (open, closed, and open ones owned by the user)
 * that all share one ObservableCollection. Once loaded, it fetches search records, merges them per
 * id into a tag on each list item, and builds two filtered views: matches inside the selected tab
 * and matches in the other tabs. Typing in the search box (throttled) and changing tabs re-run or
 * refresh those filters. Data-modified events fetch created or updated records, flag deleted ones,
 * and rebuild the search views. Every change to bound state is marshalled to the dispatcher.
 */
using Shared;
using Shared.Models;
using Shared.Models.Model;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Shared.Salesflow;

namespace ViewModel
{
    public class OpportunitiesVm : RootListView, INavigationActionsProvider
    {
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Null until the load finishes, so code that reads SelectedIndex against Items must allow
        /// for a null array.
        /// </summary>
        private TabItemVm<OpportunityListItemVm>[] _items;
        private SearchVm _search;
        private IOpportunitiesAgent _repoAgent;
        /// <summary>
        /// A value of -1 means no tab is selected.
        /// </summary>
        private int _selectedIndex = -1;
        private ObservableCollection<OpportunityListItemVm> _allOpportunities;
        private bool _loading;
        private bool _isSearching;
        private ICollectionView _currentSearchItems;
        private ICollectionView _otherSearchItems;
        private string _selectedFilterName;
        /// <summary>
        /// Stays null until RefreshSearchData has run once; SelectedIndex and ApplySearchFilter
        /// check it to tell whether the search views exist yet.
        /// </summary>
        private CollectionViewSource _cSearch;
        private CollectionViewSource _oSearch;
        private ViewModelMaker _vmMaker;
        private ICommand _cmdOpenSearchItem;

        public string SelectedFilterName
        {
            get => _selectedFilterName;
            set
            {
                if (_selectedFilterName == value)
                {
                    return;
                }

                _selectedFilterName = value;
                OnPropertyChanged(nameof(SelectedFilterName));
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;

            set
            {
                if (value == _selectedIndex)
                {
                    return;
                }

                _selectedIndex = value;
                // An index outside the array, or a change made before Items is set, clears the
                // filter name instead of throwing.
                if (Items == null || Items.Length <= _selectedIndex || _selectedIndex < 0)
                {
                    SelectedFilterName = null;
                }
                else
                {
                    SelectedFilterName = Items[_selectedIndex].Name;
                }

                // Both search filters read Items[SelectedIndex] each time they run, so switching
                // tabs only needs a Refresh to move matches between the current-tab and other-tab
                // lists. Background priority lets the tab switch render first.
                if (_cSearch != null)
                {
                    Application.Current.Dispatcher.InvokeAsync(delegate
                    {
                        CurrentSearchItems?.Refresh();
                        OtherSearchItems?.Refresh();
                    }, DispatcherPriority.Background);
                }

                OnPropertyChanged(nameof(SelectedIndex));
            }
        }

        public TabItemVm<OpportunityListItemVm>[] Items
        {
            get => _items;

            set
            {
                // Arrays compare by reference here, so assigning a new array always raises the
                // change, even when its contents are the same.
                if (Equals(value, _items))
                {
                    return;
                }

                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public SearchVm Search
        {
            get => _search;

            set
            {
                if (value == _search)
                {
                    return;
                }

                _search = value;
                OnPropertyChanged(nameof(Search));
            }
        }

        public ObservableCollection<OpportunityListItemVm> AllOpportunities
        {
            get => _allOpportunities;
            set
            {
                // Unlike the other setters, this one raises the change even when the same
                // collection is assigned again.
                _allOpportunities = value;
                OnPropertyChanged(nameof(AllOpportunities));
            }
        }

        public ICollectionView CurrentSearchItems
        {
            get => _currentSearchItems;
            set
            {
                if (_currentSearchItems == value)
                {
                    return;
                }
                _currentSearchItems = value;
                OnPropertyChanged(nameof(CurrentSearchItems));
            }
        }

        public ICollectionView OtherSearchItems
        {
            get => _otherSearchItems;
            set
            {
                if (_otherSearchItems == value)
                {
                    return;
                }
                _otherSearchItems = value;
                OnPropertyChanged(nameof(OtherSearchItems));
            }
        }

        public bool Loading
        {
            get => _loading;
            set
            {
                if (value == _loading)
                {
                    return;
                }
                _loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }

        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                if (_isSearching == value)
                {
                    return;
                }
                _isSearching = value;
                OnPropertyChanged(nameof(IsSearching));
            }
        }

        public ICommand CmdOpenSearchItem
        {
            get => _cmdOpenSearchItem;
            set
            {
                if (Equals(value, _cmdOpenSearchItem)) return;
                _cmdOpenSearchItem = value;
                OnPropertyChanged(nameof(CmdOpenSearchItem));
            }
        }

        /// <summary>Initializes a new instance of the <see cref="OpportunitiesVm"/> class.</summary>
        /// <param name="serviceInterface"></param>
        /// <param name="viewModelStack">Stack of viewmodels for reactive navigation</param>
        public OpportunitiesVm(IServiceInteractions serviceInterface, IDialogService dialogService, IViewModelStack viewModelStack, SalesflowContext previousContext) : base(serviceInterface, viewModelStack, previousContext)
        {
            _dialogService = dialogService;
            _vmMaker = new ViewModelMaker(serviceInterface, viewModelStack, previousContext);
            _repoAgent = serviceInterface.RepoProvider.Opportunities;
            // Loading is cleared either at the end of a successful load or in the catch below.
            Loading = true;
            // The load runs on the thread pool. Because the catch swallows exceptions, the
            // continuation calls Observe(true) whether or not loading succeeded.
            Task.Run(async () =>
            {
                try
                {
                    await LoadOpportunitiesAsync();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                    // After a failed load, only the busy flag is reset. Items and AllOpportunities
                    // keep their earlier values, which are null on the first load.
                    Application.Current.Dispatcher?.Invoke(() => Loading = false);
                }
            }).ContinueWith(x => Observe(true));
            // The ?. yields a null placeholder when the resource lookup returns nothing.
            Search = new SearchVm { Placeholder = Application.Current.Resources["Oppty_SearchOpportunities"]?.ToString() };
            // Throttle waits until the text has been unchanged for half a second, so quickly
            // typing "acme" gives a single callback with "acme". ObserveOnDispatcher puts the
            // handler on the UI thread. Clearing the text only sets IsSearching to false; the last
            // filter stays on the views.
            Search.SearchChange.Throttle(TimeSpan.FromSeconds(0.5)).ObserveOnDispatcher().Subscribe((txt) => {
                IsSearching = !string.IsNullOrEmpty(txt);
                if (IsSearching && CurrentSearchItems != null)
                {
                    ApplySearchFilter(txt);
                }
            });
            // Only string parameters, taken as an opportunity id, are handled. The record is
            // fetched on the thread pool, and NavigateToOppty moves back to the UI thread.
            CmdOpenSearchItem = new RelayCommand(x =>
            {
                if (x is string id)
                {
                    Task.Run(async () =>
                    {
                        var oppty = await _repoAgent.Get(id);
                        NavigateToOppty(oppty);
                    });
                }
            });

        }

        private async Task LoadOpportunitiesAsync()
        {
            // A null list from the agent becomes an empty list. An empty DivisionContext keeps
            // every opportunity.
            var opportunities = await _repoAgent.List();
            var division = DivisionContext;
            var listItems =
                opportunities?.Where(x => string.IsNullOrEmpty(division) || x.Division == division)
                    .Select(e => new OpportunityListItemVm(e)) ?? new List<OpportunityListItemVm>();
            // The LINQ query is deferred and is first enumerated here, on the UI thread, when the
            // ObservableCollection copies it.
            Application.Current.Dispatcher?.Invoke(() =>
            {
                AllOpportunities = new ObservableCollection<OpportunityListItemVm>(listItems);
                // All three tabs share one grouping, which turns each CloseDate into a
                // month-and-year label, so opportunities closing in the same month fall into one
                // group.
                var grouping = new PropertyGroupDescription("CloseDate", new DateToMonthConverter());
                // Open tabs sort by close date ascending, so the nearest deadline comes first. The
                // closed tab sorts descending, so the most recently closed comes first.
                Items = new[]
                    {
                    new TabItemVm<OpportunityListItemVm>(AllOpportunities, grouping, new SortDescription("CloseDate", ListSortDirection.Ascending), item =>
                        item is OpportunityListItemVm oppty && !oppty.IsClosed, ShowDetail)
                    {
                        Name = Application.Current.Resources["Oppty_Open"]?.ToString(), Index = 0
                    },
                    new TabItemVm<OpportunityListItemVm>(AllOpportunities, grouping, new SortDescription("CloseDate", ListSortDirection.Descending), item =>
                        item is OpportunityListItemVm oppty && oppty.IsClosed, ShowDetail)
                    {
                        Name = Application.Current.Resources["Oppty_Closed"]?.ToString(), Index = 1
                    },
                    new TabItemVm<OpportunityListItemVm>(AllOpportunities, grouping, new SortDescription("CloseDate", ListSortDirection.Ascending), item =>
                        item is OpportunityListItemVm oppty && !(oppty.IsClosed) && oppty.BaseOpportunity.IsMine, ShowDetail)
                    {
                        Name = Application.Current.Resources["Oppty_OwnedByMe"]?.ToString(), Index = 2
                    }
                    };
                Loading = false;
                // Selects the "owned by me" tab. It is set after Items so the setter can read the
                // tab name. _cSearch is still null at this point, so no refresh is queued.
                SelectedIndex = 2;
                // The search data is loaded without awaiting; its work continues on the thread
                // pool after this callback returns.
                RefreshSearchData();
            });
        }

        private async Task RefreshSearchData()
        {
            await Task.Run(async () =>
            {
                var search = await _repoAgent.Search();
                // Records are grouped by Id. The first record in each group becomes the tag, and
                // its Text is overwritten with the non-empty texts of the whole group joined by ",
                // ". For example, texts "a", "" and "b" become "a, b". Grouping makes the
                // dictionary keys unique.
                var searchMap = search.GroupBy(x => x.Id).Select(x =>
                {
                    var main = x.FirstOrDefault();
                    main.Text = string.Join(", ",
                        x.Where(k => !string.IsNullOrEmpty(k.Text)).Select(k => k.Text));
                    return main;
                }).ToDictionary(x => x.Id, x => x); ;
                Application.Current.Dispatcher?.InvokeAsync(() =>
                {
                    foreach (var oppty in AllOpportunities)
                    {
                        // Items with no search record keep their previous SearchTag. If that tag
                        // is null, no search filter will ever match the item.
                        if (searchMap.TryGetValue(oppty.BaseOpportunity.Id, out var searchItem))
                        {
                            oppty.SearchTag = searchItem;
                        }
                    }
                    // Two separate sources over the same sequence let each view carry its own
                    // filter. They are built over a LINQ query, not the ObservableCollection, so
                    // they pick up added or removed items only when this method runs again.
                    _cSearch = new CollectionViewSource { Source = AllOpportunities.Where(x => !x.IsRemoved) };
                    _oSearch = new CollectionViewSource { Source = AllOpportunities.Where(x => !x.IsRemoved) };
                    CurrentSearchItems = _cSearch.View;
                    OtherSearchItems = _oSearch.View;
                    // When no search is active, both views filter out every item so the result
                    // lists are empty. Otherwise the current text is reapplied to the new views.
                    if (!IsSearching)
                    {
                        CurrentSearchItems.Filter = (x) => false;
                        OtherSearchItems.Filter = (x) => false;
                    }
                    else
                    {
                        ApplySearchFilter(Search.SearchText);
                    }
                });
            });
        }

        /// <summary>
        /// Used only for grouping. A DateTime becomes its full month name and four-digit year,
        /// formatted with the thread's current culture. Any other value, including null, gives
        /// null, so those items share a null group. Conversion works one way only.
        /// </summary>
        private class DateToMonthConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value is DateTime)
                {
                    var date = (DateTime) value;
                    return ((DateTime) value).ToString("MMMM yyyy");
                }

                return null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Each numeric type is formatted as en-US currency with two decimals; for example, 1234.5m
        /// gives "$1,234.50". Strings are returned unchanged. Null and any other type, such as
        /// long, give an empty string.
        /// </summary>
        public static string GetCurrencyString(object value)
        {
            switch (value)
            {
                case decimal v:
                    return v.ToString("C2", new CultureInfo("en-US"));
                case double value1:
                    return value1.ToString("C2", new CultureInfo("en-US"));
                case int value2:
                    return value2.ToString("C2", new CultureInfo("en-US"));
                case float value3:
                    return value3.ToString("C2", new CultureInfo("en-US"));
                case string _:
                    return value as string;
            }

            return string.Empty;
        }

        /// <summary>
        /// Passed to every tab as its item action. It fetches the full record by id before
        /// navigating, so the detail view gets current data rather than the list item. Any other
        /// parameter type is ignored.
        /// </summary>
        protected void ShowDetail(object param)
        {
            if (param is OpportunityListItemVm oppty)
            {
                Task.Run(async () =>
                {
                    var item = await _repoAgent.Get(oppty.BaseOpportunity.Id);
                    Debug.Assert(ViewModelStack != null, "VM.VmStack != null");
                    NavigateToOppty(item);
                });
            }
        }

        /// <summary>
        /// The detail view model is built on the UI thread, and CreateView is called before it is
        /// pushed. Its NotifyClose event pops the stack, which closes it.
        /// </summary>
        private void NavigateToOppty(OpportunityLite oppty)
        {
            Application.Current.Dispatcher?.InvokeAsync(delegate
            {
                var v = new OpportunityDetailVm(oppty, ServiceInterface, ViewModelStack, CurrentSalesflowContext);
                v.CreateView();
                v.NotifyClose += delegate {
                    ViewModelStack.Pop(false);
                };
                ViewModelStack.Push(v);
            });
        }

        private void ApplySearchFilter(string txt)
        {
            if (_cSearch != null)
            {
                // The current-tab view keeps only items that pass the selected tab's filter, and
                // the other view below keeps only items that fail it. A matching item therefore
                // appears in exactly one of the two lists. txt is captured when the filter is set,
                // and the tab is looked up on every evaluation.
                CurrentSearchItems.Filter = x =>
                {
                    var filter = Items[SelectedIndex].ActiveFilter;

                    if (x is OpportunityListItemVm oppty && oppty.SearchTag != null && filter(oppty))
                    {
                        // Filter within current tab
                        var item = oppty.SearchTag;
                        // Each field is checked in turn with a case-insensitive, culture-aware
                        // substring test, and null fields count as no match. For example, "ren"
                        // matches a Name of "Renewal". The merged Text field lets one search hit
                        // any of the grouped records.
                        if ((item.Name?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        } if ((item.Stage?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        } if ((item.NextStep?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        } if ((item.Description?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        } if ((item.Text?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        }
                    }
                    return false;
                };
            }
            if (_oSearch != null)
            {
                OtherSearchItems.Filter = x =>
                {
                    var fn = Items[SelectedIndex].ActiveFilter;
                    // This is the inverse of the tab test, so results from the other tabs never
                    // repeat those shown for the current tab.
                    if (x is OpportunityListItemVm oppty && oppty.SearchTag != null && !fn(oppty))
                    {
                        //Search in other tabs
                        var item = oppty.SearchTag;
                        if ((item.Name?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        }
                        if ((item.Stage?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        }
                        if ((item.NextStep?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        }
                        if ((item.Description?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        }
                        if ((item.Text?.IndexOf(txt, StringComparison.CurrentCultureIgnoreCase) ?? -1) != -1)
                        {
                            return true;
                        }
                    }
                    return false;
                };
            }
        }

        public override void DataModified(DataModifiedEvent modifiedEvent)
        {
            // Account changes matter because opportunities point to their company through
            // CompanyRecordId.
            if (modifiedEvent.ContainsType("Account"))
            {
                Task.Run(async () =>
                {
                    //Make sure updated accounts names update the opportunity names
                    var idMap = modifiedEvent.ModifiedItems.ToDictionary(x => x.Id, x => 1);
                    // Keyed by opportunity id so that each refetched record can find its list item
                    // below.
                    var related = AllOpportunities.Where(x => !string.IsNullOrEmpty(x.BaseOpportunity.CompanyRecordId) && idMap.ContainsKey(x.BaseOpportunity.CompanyRecordId)).ToDictionary(x => x.BaseOpportunity.Id, x => x);
                    if (related.Any())
                    {
                        var changedItems = new List<OpportunityLite>();
                        // Records are fetched one at a time off the UI thread, and the list items
                        // are updated only after all fetches finish.
                        foreach (var item in related)
                        {
                            changedItems.Add(await _repoAgent.Get(item.Key));
                        }
                        Application.Current.Dispatcher?.InvokeAsync(() =>
                        {
                            foreach (var oppty in changedItems)
                            {
                                related[oppty.Id].Update(oppty);
                            }
                            // The search data is rebuilt so the tags reflect the updated records.
                            RefreshSearchData();
                        });
                    }
                });
            }
            if (modifiedEvent.ContainsType("Opportunity"))
            {
                // The opportunity ids in the event are split by kind of change; entries of other
                // types are ignored here.
                string[] newIds = modifiedEvent.ModifiedItems.Where(x => x.Type == "Opportunity" && x.Modification == Shared.DataModifiedEvent.ModificationType.Created).Select(x => x.Id).ToArray();
                string[] changedIds = modifiedEvent.ModifiedItems.Where(x => x.Type == "Opportunity" && x.Modification == Shared.DataModifiedEvent.ModificationType.Updated).Select(x => x.Id).ToArray();
                string[] deletedIds = modifiedEvent.ModifiedItems.Where(x => x.Type == "Opportunity" && x.Modification == Shared.DataModifiedEvent.ModificationType.Deleted).Select(x => x.Id).ToArray();
                Task.Run(async () =>
                {
                    var newItems = new List<OpportunityLite>();
                    foreach (var id in newIds)
                    {
                        newItems.Add(await _repoAgent.Get(id));
                    }
                    var changedItems = new List<OpportunityLite>();
                    foreach (var id in changedIds)
                    {
                        changedItems.Add(await _repoAgent.Get(id));
                    }
                    Application.Current.Dispatcher?.InvokeAsync(()=>
                    {
                        // Created records outside the current division are skipped, matching the
                        // filter used at load. Updated records whose id is not in the list are
                        // ignored.
                        foreach (var oppty in newItems.Where(x => string.IsNullOrEmpty(DivisionContext) || x.Division == DivisionContext))
                        {
                            AllOpportunities.Add(new OpportunityListItemVm(oppty));
                        }                        
                        foreach (var oppty in changedItems)
                        {
                            AllOpportunities.FirstOrDefault(x => x.BaseOpportunity.Id == oppty.Id)?.Update(oppty);
                        }
                        // Deleted opportunities are flagged rather than removed from the
                        // collection. The search views drop them when they are rebuilt below.
                        foreach (var oppty in AllOpportunities)
                        {
                            if (deletedIds.Contains(oppty.BaseOpportunity.Id))
                            {
                                oppty.IsRemoved = true;
                            }
                        }
                        // The tabs are refreshed only when at least one updated record belongs to
                        // the current division. New items reach the collection through its own
                        // change notifications.
                        if (changedItems.Any(x => string.IsNullOrEmpty(DivisionContext) || x.Division == DivisionContext))
                        {
                            foreach (var item in Items)
                            {
                                item.Refresh();
                            }
                        }
                        RefreshSearchData();
                    });                    
                });
            }
        }
    }
}
