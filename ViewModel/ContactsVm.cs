/*
 * Backs a tabbed contact list covering accounts, contacts and leads, with All, Accounts, Contacts,
 * Leads, Favorites and Recent tabs plus a search box. The constructor starts a background load
 * that fetches lite contacts and recent record IDs. It then builds AllLiteContacts, the per-kind
 * sub-lists, the six tabs and two search views on the UI dispatcher. After that, DataModified
 * events patch the shared AllLiteContacts items in place, and record-viewed events reorder the
 * Recent queue. Search text is throttled and applied as filters on two collection views: one for
 * the five non-Recent tabs and one for Recent. Selecting an item resolves its full record and
 * pushes a detail view model onto the shared view-model stack.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Shared;
using Shared.Data.Repository;
using Shared.Models.Model;
using Shared.Salesflow;
using ViewModel.Api;
using ViewModel.Create;
using ViewModel.Detail;
using ViewModel.Models.Contact;
using ViewModel.Util;

namespace ViewModel
{
    using Shared.Models.CoreModel;

    using Lead = ViewModel.Models.Contact.Lead;

    /*
     * The universal view of all Contacts(Account, Contact and Lead)
     */

    public class ContactsVm : RootListView, IRecordViewedObserver, INavigationActionsProvider
    {
        /// <summary>
        /// Builds the create-contact view models used by CreateContact, with the same services,
        /// stack and context passed to this class.
        /// </summary>
        private readonly ViewModelMaker _viewModelMaker;
        /// <summary>
        /// Subscription to app events for record views; it is disposed and replaced on each
        /// ObserveRecordViewed(true) call so handlers do not stack.
        /// </summary>
        private IDisposable _recordViewedObserver;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Repository used for the lite list, recent IDs, full records in ShowDetail and refreshed
        /// items in DataModified.
        /// </summary>
        private readonly ContactRepository _contactRepository;

        private TabItemVm<ContactListItem>[] _items;
        private SearchVm _search;
        private bool _loading;
        private bool _isSearching;
        private bool _isRecentSearching;
        /// <summary>
        /// Sources behind AllSearchItems and RecentSearchItems; both are recreated on every
        /// RefreshSearchData or RefreshRecentSearchData call, and SearchInAllTabs only filters when
        /// a source exists.
        /// </summary>
        private CollectionViewSource _allSearchItemsSource;
        private CollectionViewSource _recentSearchItemsSource;

        private ICollectionView _allSearchItems;
        private ICollectionView _recentSearchItems;

        /// <summary>
        /// Upper bound passed both to the recent-ID query and to the Recent queue's constructor, so
        /// at most this many recent IDs are requested.
        /// </summary>
        private const int MAX_RECENT_CONTACT = 10;

        private string _selectedFilterName;
        public string SelectedFilterName
        {
            get => _selectedFilterName;

            set
            {
                if (_selectedFilterName == value)
                    return;

                _selectedFilterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at -1, meaning no tab has been chosen yet; SetDefaultFilter only picks a tab
        /// while it is still -1.
        /// </summary>
        private int _selectedIndex = -1;
        public int SelectedIndex
        {
            get => _selectedIndex;

            set
            {
                if (value == _selectedIndex)
                    return;

                _selectedIndex = value;
                // Items must already be built before a new index is assigned, because the
                // placeholder and filter name are read from Items at that index.
                Search.Placeholder = Items[_selectedIndex].SearchTextPlaceholder;
                SelectedFilterName = Items[_selectedIndex].Name;

                // refresh search item base on newly selected item
                if (IsSearching || IsRecentSearching)
                {
                    // Deferred at Background priority so the flags and filters are re-evaluated
                    // after the tab switch settles; the filter lambdas read SelectedIndex when
                    // they run, so refreshing makes them re-run against the new tab. For example,
                    // switching to index 5 while searching sets IsRecentSearching true and
                    // IsSearching false.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        IsSearching = _recentTabIndex != SelectedIndex;
                        IsRecentSearching = _recentTabIndex == SelectedIndex;

                        AllSearchItems?.Refresh();
                        RecentSearchItems.Refresh();
                    }, DispatcherPriority.Background);
                }

                OnPropertyChanged();
            }
        }

        public TabItemVm<ContactListItem>[] Items
        {
            get => _items;

            set
            {
                if (Equals(value, _items))
                    return;

                _items = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each tab collection exposes the Items of a ContactListVm built with a predicate on the
        /// contact kind; All accepts every contact.
        /// </summary>
        public ObservableCollection<IListViewItem> All => _allVm.Items;
        private readonly ContactListVm _allVm =
            new ContactListVm(c => true);

        public ObservableCollection<IListViewItem> Accounts => _accountsVm.Items;
        private readonly ContactListVm _accountsVm =
        new ContactListVm(c => c.IsCompany());

        public ObservableCollection<IListViewItem> Contacts => _contactsVm.Items;
        private readonly ContactListVm _contactsVm = new ContactListVm(c => c.IsContact());

        public ObservableCollection<IListViewItem> Leads => _leadsVm.Items;
        private readonly ContactListVm _leadsVm =
            new ContactListVm(c => c.IsLead());

        public ObservableCollection<IListViewItem> Favorites => _favoritesVm.Items;
        private readonly ContactListVm _favoritesVm =
            new ContactListVm(c => c.IsFavorite);

        public RelayCommand CmdSelect { get; set; }
        public RelayCommand CmdCreate { get; set; }

        public SearchVm Search
        {
            get => _search;

            set
            {
                if (value == _search)
                    return;

                _search = value;
                OnPropertyChanged();
            }
        }

        public bool Loading
        {
            get => _loading;

            set
            {
                if (value == _loading)
                    return;

                _loading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while search text is active and a non-Recent tab is selected; SearchInAllTabs and
        /// the SelectedIndex setter keep it the exact opposite of IsRecentSearching unless the
        /// search text is blank.
        /// </summary>
        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                if (_isSearching == value)
                    return;

                _isSearching = value;
                OnPropertyChanged();
            }
        }

        public bool IsRecentSearching
        {
            get => _isRecentSearching;
            set
            {
                if (_isRecentSearching == value)
                    return;

                _isRecentSearching = value;
                OnPropertyChanged();
            }
        }

        public ICollectionView AllSearchItems
        {
            get => _allSearchItems;

            set
            {
                if (_allSearchItems == value)
                    return;

                _allSearchItems = value;
                OnPropertyChanged();
            }
        }

        public ICollectionView RecentSearchItems
        {
            get => _recentSearchItems;

            set
            {
                if (_recentSearchItems == value)
                    return;

                _recentSearchItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shared list of every loaded contact; all five non-Recent tabs, the sub-lists and
        /// AllSearchItems are built from these same item instances.
        /// </summary>
        public ObservableCollection<ContactListItem> AllLiteContacts { get; set; }
        /// <summary>
        /// Recent contacts in the order supplied by the repository and by record-viewed events;
        /// items are the same instances held in AllLiteContacts.
        /// </summary>
        public ObservableQueue<ContactListItem> RecentLiteContacts { get; set;  }

        /// <summary>
        /// Position of the Recent tab in Items; it is set to 5 in the constructor, matching the
        /// sixth tab built in LoadAllContactsAsync.
        /// </summary>
        private readonly int _recentTabIndex;

        /// <summary>
        /// A new context is built on every read, in Select mode, covering the Contact, Lead and
        /// Account model objects; detail view models receive it as their previous context.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => new SalesflowContext
        (
            previousContext: PreviousSalesflowContext,
            salesflowMode: Shared.Salesflow.Context.Mode.Select,
            modelObjects: new List<string> { "Contact", "Lead", "Account" },
            auxiliaryValues: null
        );

        public ContactsVm(IServiceInteractions serviceInterface, IDialogService dialogService,
            IViewModelStack viewModelStack, SalesflowContext previousContext)
        : base(serviceInterface, viewModelStack, previousContext)
        {
            // Sets up the commands and the empty collections before the load starts, because the
            // load fills these same collection instances.
            _viewModelMaker = new ViewModelMaker(serviceInterface, viewModelStack, previousContext);
            _dialogService = dialogService;
            _contactRepository = serviceInterface.RepoFactory.GetContactRepository();
            CmdSelect = new RelayCommand(ShowDetail);
            CmdCreate = new RelayCommand(CreateContact);

            AllLiteContacts = new ObservableCollection<ContactListItem>();
            RecentLiteContacts = new ObservableQueue<ContactListItem>(MAX_RECENT_CONTACT);

                // Loading is raised before the background task starts; it is cleared either at the
                // end of the successful load or in the catch block below, where it is marshalled
                // onto the dispatcher because the task runs off the UI thread.
                Loading = true;
                Task.Run(async () =>
                {
                    try
                    {
                        await LoadAllContactsAsync();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex);
                        Application.Current.Dispatcher?.Invoke(() => Loading = false);
                    }
                });

            // Assigned in the constructor because the field is readonly; the load builds the
            // Recent tab using this value.
            _recentTabIndex = 5;

            Search = new SearchVm
            {
                Placeholder = Application.Current.Resources["StrSearchContact"]?.ToString() ?? "Search Contact"
            };
            // Throttle passes on only the text that has stayed unchanged for half a second, and
            // ObserveOnDispatcher runs SearchInAllTabs on the UI thread. Typing "a", "an" and
            // "ann" quickly therefore yields a single call with "ann".
            Search.SearchChange.Throttle(TimeSpan.FromSeconds(0.5)).ObserveOnDispatcher().Subscribe(SearchInAllTabs);
        }

        /// <summary>
        /// Sets the searching flags and installs filter predicates on both search views. Blank or
        /// whitespace text clears both flags and leaves the existing filters in place. Each
        /// predicate captures the trimmed text and reads SelectedIndex at evaluation time, so only
        /// one of the two views can yield items for a given tab.
        /// </summary>
        private void SearchInAllTabs(string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                IsSearching = false;
                IsRecentSearching = false;
                return;
            }
            // Exactly one flag is true for non-blank text: the Recent tab selects the recent view,
            // and any other tab selects the all-contacts view.
            IsSearching = _recentTabIndex != SelectedIndex;
            IsRecentSearching = _recentTabIndex == SelectedIndex;

            // filter tabs other than Recent tab
            searchText = searchText.Trim();
            if (AllSearchItems != null && _allSearchItemsSource != null)
            {
                // Matches when the item passes the selected tab's ActiveFilter, is not removed,
                // has a non-blank Name and that name contains the text ignoring case. For example,
                // "ann" matches "Joanna" at index 2. A merged contact whose own name misses is
                // still matched if any original's LeftTitle or RightTitle contains the text.
                AllSearchItems.Filter = (x) =>
                {
                    if (_recentTabIndex == SelectedIndex)
                        return false;

                    var activeFilter = Items[SelectedIndex].ActiveFilter;
                    var item = x as ContactListItem;
                    if (item != null && activeFilter(item))
                    {
                        var heading = item.Name?.ToString();
                        if (item.IsRemoved || string.IsNullOrWhiteSpace(heading))
                            return false;

                        var result = heading.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1;
                        if (!result && item.IsMergedContact)
                        {
                            foreach (var litecontact in item.OriginalLiteContacts)
                            {
                                if ((litecontact.LeftTitle?.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) ?? -1) != -1) return true;
                                if ((litecontact.RightTitle?.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) ?? -1) != -1) return true;
                            }
                        }
                        return result;
                    }

                    return false;
                };
            }

            // filter only Recent tab
            if (RecentSearchItems != null && _recentSearchItemsSource != null)
            {
                // Same matching as above, but it is only active on the Recent tab and always uses
                // the Recent tab's ActiveFilter.
                RecentSearchItems.Filter = (x) =>
                {
                    if (_recentTabIndex != SelectedIndex)
                        return false;

                    var activeFilter = Items[_recentTabIndex].ActiveFilter;
                    var item = x as ContactListItem;
                    if (item != null && activeFilter(item))
                    {
                        var heading = item.Name?.ToString();
                        if (item.IsRemoved || string.IsNullOrWhiteSpace(heading))
                            return false;

                        var result = heading.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1;
                        if (!result && item.IsMergedContact)
                        {
                            foreach (var litecontact in item.OriginalLiteContacts)
                            {
                                if ((litecontact.LeftTitle?.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) ?? -1) != -1) return true;
                                if ((litecontact.RightTitle?.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) ?? -1) != -1) return true;
                            }
                        }
                        return result;
                    }

                    return false;
                };
            }
        }

        /// <summary>
        /// Rebuilds the all-contacts search view over the non-removed items, then rebuilds the
        /// recent view inside the same dispatcher call. The order guarantees that AllSearchItems
        /// exists when RefreshRecentSearchData sets filters on it.
        /// </summary>
        private void RefreshSearchData()
        {
            // Results for Search All tab
            Application.Current.Dispatcher?.InvokeAsync(async () =>
            {
                _allSearchItemsSource = new CollectionViewSource
                {
                    Source = AllLiteContacts.Where(x => !x.IsRemoved)
                };

                AllSearchItems = _allSearchItemsSource.View;
                RefreshRecentSearchData();
            });
        }

        /// <summary>
        /// Rebuilds the recent search view. It then either re-applies the current search text to
        /// both views or sets both filters to reject everything, so nothing shows in the search
        /// results while no search is active.
        /// </summary>
        private void RefreshRecentSearchData()
        {
            Application.Current.Dispatcher?.InvokeAsync(() =>
            {
                _recentSearchItemsSource = new CollectionViewSource
                {
                    Source = RecentLiteContacts.Where(x => !x.IsRemoved)
                };

                RecentSearchItems = _recentSearchItemsSource.View;

                if (IsSearching || IsRecentSearching)
                {
                    SearchInAllTabs(Search.SearchText);
                }
                else
                {
                    RecentSearchItems.Filter = (x) => { return false; };
                    AllSearchItems.Filter = (x) => { return false; };
                }
            });
        }

        /// <summary>
        /// Opens the detail view for a list item. A cached BaseContact picks the detail type from
        /// its runtime type. Otherwise the full record is fetched by record ID, using the
        /// repository type that matches the item's kind. It is then converted and cached on the
        /// item, so the next open skips the fetch. A missing record, or an item matching no kind,
        /// returns without opening anything.
        /// </summary>
        private async void ShowDetail(object param)
        {

            var tsItem = param as ContactListItem;
            if(tsItem == null) return;

            AbstractContactDetailsVm vm = null;

            var model = tsItem.BaseContact;

            if (model != null)
            {
                // set client services for Abstract contacts
                model.GetAbstractContact().SetClientServicesProviders(DataApi.Instance.ClientServiceProvider);

                if (model is Lead)
                {
                    var lead = model as Lead;
                    vm = new LeadDetailsVm(lead, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
                }
                else if (model is Account)
                {
                    var acc = model as Account;
                    vm = new AccountDetailsVm(acc, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
                }
                else if (model is Contact)
                {
                    var con = model as Contact;
                    vm = new ContactDetailsVm(con, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
                }
            }
            else
            {
                if (tsItem.IsLead())
                {
                    var lead = await _contactRepository.GetByRecordId<Shared.Models.Model.Lead>(tsItem.RecordId);
                    if(lead == null) return;

                    var model1 = ContactToIContactModel(lead, _contactRepository);
                    // Caching the converted model means later selections of this item take the
                    // first branch and skip the repository call.
                    tsItem.BaseContact = model1;
                    vm = new LeadDetailsVm(model1, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
                }
                else if (tsItem.IsCompany())
                {
                    var acc = await _contactRepository.GetByRecordId<Company>(tsItem.RecordId);
                    if(acc == null) return;

                    var model1 = ContactToIContactModel(acc, _contactRepository);
                    tsItem.BaseContact = model1;
                    vm = new AccountDetailsVm(model1, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
                }
                else if (tsItem.IsContact())
                {
                    var con = await _contactRepository.GetByRecordId<Person>(tsItem.RecordId);
                    if(con == null) return;

                    var model1 = ContactToIContactModel(con, _contactRepository);
                    tsItem.BaseContact = model1;
                    vm = new ContactDetailsVm(model1, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
                }
            }

            // The close handler is attached before the push, so closing the detail view pops it
            // off the same stack it was pushed to.
            if(vm == null) return;

            vm.CreateView();
            vm.NotifyClose += _ => ViewModelStack.Pop();

            ViewModelStack.Push(vm);
        }

        /// <summary>
        /// Parameter is the contact type name given by the command; a null or blank value does
        /// nothing, and any other value is passed to ViewModelMaker to build the create form.
        /// </summary>
        private async void CreateContact(object param)
        {
            var type = param as string;
            if (type == null || string.IsNullOrWhiteSpace(type))
                return;

            ContactCreateVm vm = await _viewModelMaker.CreateContactObjectVm(type);

            vm.CreateView();
            vm.NotifyClose += _ => ViewModelStack.Pop();

            ViewModelStack.Push(vm);
        }

        /// <summary>
        /// Repository reads run on the calling worker thread; all collection and tab work is done
        /// in one Dispatcher.Invoke because those collections are bound to the UI.
        /// </summary>
        private async Task LoadAllContactsAsync()
        {  
            IList<IContactLite> liteContacts = await _contactRepository.GetAllLite<IContactLite>();
            IList<string> contacts = await _contactRepository.GetRecentRecordsIdNonHidden(MAX_RECENT_CONTACT);
            Application.Current.Dispatcher?.Invoke(async () =>
            {
                AllLiteContacts.Clear();

                var division = DivisionContext;
                // Division filter: with no DivisionContext every contact is kept; otherwise a
                // contact is kept if its Division equals the context or is empty. With context
                // "East", "East" and "" are kept and "West" is dropped. Results are added in
                // LeftTitle order.
                foreach (var c in liteContacts.Where(x => string.IsNullOrEmpty(division) || x.Division == division || string.IsNullOrEmpty(x.Division)).OrderBy(c => c.LeftTitle))
                {
                    var item = new ContactListItem(c);
                    AllLiteContacts.Add(item);
                }    

                // Each sub-list gets the items matching its kind from the same AllLiteContacts
                // instances, so later updates to an item are seen in every tab.
                _allVm.Init(AllLiteContacts);
                _accountsVm.Init(AllLiteContacts.Where(c => c.IsCompany()));
                _contactsVm.Init(AllLiteContacts.Where(c => c.IsContact()));
                _leadsVm.Init(AllLiteContacts.Where(c => c.IsLead()));
                _favoritesVm.Init(AllLiteContacts.Where(c => c.IsFavorite)); 

                RecentLiteContacts.Clear();
                // Recent IDs are resolved against AllLiteContacts in the repository's order; IDs
                // with no loaded item, such as contacts dropped by the division filter, are
                // skipped.
                foreach (var item in contacts)
                {
                    var contact = AllLiteContacts.FirstOrDefault(c => c.GetRecordId().Equals(item));
                    if (contact != null)
                    {
                        RecentLiteContacts.AddToBottom(contact);
                    }
                }

                // Tabs 0 to 4 are views over AllLiteContacts, grouped by GroupName and sorted by
                // LeftTitle, each with a predicate that also hides removed items. The Recent tab
                // is built over RecentLiteContacts without grouping or sorting descriptions,
                // unlike the other five.
                Items = new[]
                {
                    new TabItemVm<ContactListItem>(
                        AllLiteContacts,
                        // grouping property
                        new PropertyGroupDescription("GroupName"),
                        // sort property
                        new SortDescription("LeftTitle", ListSortDirection.Ascending),
                        // filter all items
                        (m) => !((ContactListItem)m).IsRemoved,                      
                        ShowDetail)
                    {
                        Name = Application.Current.Resources["StrAll"]?.ToString(),
                        HeaderTitle = Application.Current.Resources["StrCapsAll"]?.ToString() ?? "ALL",
                        Index = 0,
                        SearchTextPlaceholder = Application.Current.Resources["StrSearchAll"]?.ToString() ?? "Search All",
                        NoItemText = Application.Current.Resources["RefTxtNoContactFound"]?.ToString()
                    },
                    new TabItemVm<ContactListItem>(
                        AllLiteContacts,
                        new PropertyGroupDescription("GroupName"),
                        new SortDescription("LeftTitle", ListSortDirection.Ascending),
                        n => n is ContactListItem && ((ContactListItem) n).IsCompany() &&
                             !((ContactListItem)n).IsRemoved,
                        ShowDetail)
                    {
                        Name = Application.Current.Resources["StrAccounts"]?.ToString(),
                        HeaderTitle = Application.Current.Resources["StrCapsAccounts"]?.ToString() ?? "ACCOUNTS",
                        Index = 1,
                        SearchTextPlaceholder = Application.Current.Resources["StrSearchAccount"]?.ToString() ?? "Search Account",
                        NoItemText = Application.Current.Resources["RefTxtNoAccountFound"]?.ToString()
                    },
                    new TabItemVm<ContactListItem>(
                        AllLiteContacts,
                        new PropertyGroupDescription("GroupName"),
                        new SortDescription("LeftTitle", ListSortDirection.Ascending),
                        p => p is ContactListItem && ((ContactListItem)p).IsContact() &&
                             !((ContactListItem)p).IsRemoved,
                        ShowDetail)
                    {
                        Name =  Application.Current.Resources["StrContacts"]?.ToString(),
                        HeaderTitle = Application.Current.Resources["StrCapsContacts"]?.ToString() ?? "CONTACTS",
                        Index = 2,
                        SearchTextPlaceholder = Application.Current.Resources["StrSearchContact"]?.ToString() ?? "Search Contact",
                        NoItemText = Application.Current.Resources["RefTxtNoContactFound"]?.ToString()
                    },
                    new TabItemVm<ContactListItem>(
                        AllLiteContacts,
                        new PropertyGroupDescription("GroupName"),
                        new SortDescription("LeftTitle", ListSortDirection.Ascending),
                        s => s is ContactListItem && ((ContactListItem)s).IsLead() &&
                             !((ContactListItem)s).IsRemoved,
                        ShowDetail)
                    {
                        Name = Application.Current.Resources["StrLeads"]?.ToString(),
                        HeaderTitle = Application.Current.Resources["StrCapsLeads"]?.ToString() ?? "LEADS",
                        Index = 3,
                        SearchTextPlaceholder = Application.Current.Resources["StrSearchLead"]?.ToString() ?? "Search Lead",
                        NoItemText = Application.Current.Resources["RefTxtNoLeadFound"]?.ToString()
                    },
                    new TabItemVm<ContactListItem>(
                        AllLiteContacts,
                        new PropertyGroupDescription("GroupName"),
                        new SortDescription("LeftTitle", ListSortDirection.Ascending),
                        v => v is ContactListItem && ((ContactListItem)v).IsFavorite &&
                             !((ContactListItem)v).IsRemoved,
                        ShowDetail)
                    {
                        Name = Application.Current.Resources["StrFavorites"]?.ToString() ?? "Favorites",
                        HeaderTitle =  Application.Current.Resources["StrCapsFavorites"]?.ToString() ?? "FAVORITES",
                        Index = 4,
                        SearchTextPlaceholder = Application.Current.Resources["StrSearchFavorite"]?.ToString() ?? "Search Favorite",
                        NoItemText = Application.Current.Resources["StrNoFavContactFound"]?.ToString()
                    },
                    new TabItemVm<ContactListItem>(
                    RecentLiteContacts,
                    m => !((ContactListItem)m).IsRemoved,
                    ShowDetail)
                    {
                        Name = Application.Current.Resources["StrRecent"]?.ToString() ?? "Recent",
                        HeaderTitle = Application.Current.Resources["StrCapsRecent"]?.ToString() ?? "RECENT",
                        Index = _recentTabIndex,
                        SearchTextPlaceholder = Application.Current.Resources["StrSearchRecent"]?.ToString() ?? "Search Recent",
                        NoItemText = Application.Current.Resources["StrNoRecentContactFound"]?.ToString()
                    }
                };

                // These steps run only once Items exists. SetDefaultFilter and the search views
                // depend on the tabs, and the record-viewed subscription depends on
                // RecentLiteContacts being filled.
                SetDefaultFilter();
                RefreshSearchData();
                Observe(true);
                ((IRecordViewedObserver)this).ObserveRecordViewed(true);

                Loading = false;

                // Tabs are told that loading has finished only after Loading is cleared and all
                // collections are filled.
                foreach (var item in Items)
                {
                    item.NotifyItemsLoadingCompleted();
                }
            });
        }

        /// <summary>
        /// Clears the Recent queue and refills it from the repository's recent IDs, keeping only
        /// IDs that resolve to a loaded item. The queue stays empty while the repository call is
        /// awaited.
        /// </summary>
        private async Task LoadRecentContactsAsync()
        {
            RecentLiteContacts.Clear();
            IList<string> contacts = await _contactRepository.GetRecentRecordsIdNonHidden(MAX_RECENT_CONTACT);

            foreach (var item in contacts)
            {
                var contact = AllLiteContacts.FirstOrDefault(c => c.GetRecordId().Equals(item));
                if(contact != null)
                    RecentLiteContacts.AddToBottom(contact);
            }
        }

        /// <summary>
        /// Moves a viewed contact to the top of the Recent queue. If the ID is not in
        /// AllLiteContacts, nothing happens. The recent search view is rebuilt only when the
        /// contact was not already in the queue.
        /// </summary>
        private void UpdateRecentContactsOrder(string id)
        {
            var contact = AllLiteContacts.FirstOrDefault(c => c.GetRecordId().Equals(id));
            if (contact != null)
            {
                var isPresent = RecentLiteContacts.Contains(contact);
                RecentLiteContacts.AddToTop(contact);

                if (!isPresent)
                    RefreshRecentSearchData();
            }
        }

        /// <summary>
        /// Only acts while no tab has been selected. At Background priority it selects Recent if
        /// the queue has any entries, otherwise All (index 0); that assignment runs the
        /// SelectedIndex setter.
        /// </summary>
        private void SetDefaultFilter()
        {
            if (-1 == SelectedIndex)
            {
                Application.Current.Dispatcher?.InvokeAsync(() =>
                {
                    SelectedIndex = RecentLiteContacts.Any() ? _recentTabIndex : 0;
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Applies repository change events for the Account, Lead and Contact types to the shared
        /// items. Created items are fetched on a worker thread. Creates, modifications and
        /// deletions are then applied on the dispatcher in that order, followed by a recent-list
        /// reload, a refresh of every tab and a rebuild of the search views.
        /// </summary>
        public override void DataModified(DataModifiedEvent modifiedEvent)
        {
            var changes = modifiedEvent.ModifiedItems
                .Where(x => x.Type == "Account" || x.Type == "Lead" || x.Type == "Contact").ToList();
            var changedIds = changes.Where(x => x.Modification == DataModifiedEvent.ModificationType.Modified).Select(x => x.Id).ToArray();
            // Created entries keep both ID and type, but only the ID is used for the fetch below.
            var newContactsId = changes.Where(x => x.Modification == DataModifiedEvent.ModificationType.Created).Select(x => new Tuple<string, string>(x.Id, x.Type)).ToArray();
            var deletedIds = changes.Where(x => x.Modification == DataModifiedEvent.ModificationType.Deleted).Select(x => x.Id).ToArray();

            if (changes.Count > 0)
            {
                Task.Run(async () =>
                {
                    var newItems = new List<IContactLite>();
                    foreach (var contactId in newContactsId)
                    {
                        // Fetched one at a time; IDs that resolve to null are skipped silently.
                        var newItem = await _contactRepository.GetLiteContactByRecordId<IContactLite>(contactId.Item1);
                        if (newItem != null)
                            newItems.Add(newItem);
                    }

                    Application.Current.Dispatcher?.InvokeAsync(async () =>
                    {
                        // Uses the same division rule as the initial load, so created contacts
                        // from other divisions are not added.
                        foreach (var newItem in newItems.Where(x => string.IsNullOrEmpty(DivisionContext) || x.Division == DivisionContext || string.IsNullOrEmpty(x.Division)))
                        {
                            if (!string.IsNullOrEmpty(newItem.MergeContactId)) // part of a merged contact, not added separately
                                continue;

                            // New items are appended to the end of AllLiteContacts and offered to
                            // every sub-list; tab ordering comes from each tab's LeftTitle sort.
                            var item = new ContactListItem(newItem);
                            AllLiteContacts.Add(item);
                            _allVm.Add(item);
                            _accountsVm.Add(item);
                            _contactsVm.Add(item);
                            _leadsVm.Add(item);
                            _favoritesVm.Add(item);
                        }
                        if (changedIds.Length > 0)
                        {
                            foreach (var oldItem in AllLiteContacts)
                            {
                                if (changedIds.Contains(oldItem.GetRecordId()))
                                {
                                    //reset the related data to refresh
                                    
                                    var liteItem = await _contactRepository.GetLiteContactByRecordId<IContactLite>(oldItem.RecordId);
                                    if (liteItem != null)
                                    {
                                        // Favorite flag and group are captured before Update so
                                        // changes can be detected. A favorite toggle adds the item
                                        // to, or removes it from, the favorites list only.
                                        var favorite = oldItem.IsFavorite;
                                        var oldGroup = oldItem.GroupName;
                                        oldItem.Update(liteItem);
                                        if (favorite != oldItem.IsFavorite)
                                        {
                                            if (oldItem.IsFavorite)
                                                _favoritesVm.Add(oldItem);
                                            else _favoritesVm.Remove(oldItem);
                                        }
                                        // Group names are compared ignoring case, so "a" to "A" is
                                        // not a change. A real change, such as "A" to "B", makes
                                        // every sub-list regroup the item.
                                        if (!string.Equals(oldGroup, oldItem.GroupName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            _allVm.UpdateGroup(oldItem);
                                            _accountsVm.UpdateGroup(oldItem);
                                            _contactsVm.UpdateGroup(oldItem);
                                            _leadsVm.UpdateGroup(oldItem);
                                            _favoritesVm.UpdateGroup(oldItem);
                                        }
                                    }
                                }
                            }
                        }
                        if (deletedIds.Length > 0)
                        {
                            foreach (var oldItem in AllLiteContacts)
                            {
                                if (deletedIds.Contains(oldItem.GetRecordId()))
                                {
                                    // Deleted items stay in AllLiteContacts but are flagged
                                    // IsRemoved, which every tab predicate, both search views and
                                    // the search filters exclude; they are also removed from each
                                    // sub-list.
                                    oldItem.IsRemoved = true;
                                    _allVm.Remove(oldItem);
                                    _accountsVm.Remove(oldItem);
                                    _contactsVm.Remove(oldItem);
                                    _leadsVm.Remove(oldItem);
                                    _favoritesVm.Remove(oldItem);
                                }
                            }
                        }
                        // Recents are reloaded after deletions so removed contacts can drop out,
                        // then tabs are refreshed and the search views rebuilt over the updated
                        // items.
                        await LoadRecentContactsAsync();
                        foreach (var tabitem in Items)
                        {
                            tabitem.Refresh();
                        }
                        RefreshSearchData();
                    });
                });
            }
        }

        /// <summary>
        /// Only a true argument has an effect. Any previous subscription is disposed before
        /// subscribing again, and only RecordViewedEvent instances are forwarded to RecordViewed.
        /// </summary>
        void IRecordViewedObserver.ObserveRecordViewed(bool observe)
        {
            if (!observe)
                return;

            _recordViewedObserver?.Dispose();
            _recordViewedObserver = ServiceInterface.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
            {
                if (e is RecordViewedEvent ev)
                {
                    ((IRecordViewedObserver)this).RecordViewed(ev);
                }
            }));
        }

        void IRecordViewedObserver.RecordViewed(RecordViewedEvent recordViewedEvent)
        {
            // Only contact-like record types reorder recents; the update is queued on the
            // dispatcher because it changes UI-bound collections.
            if (recordViewedEvent.Type == "Account" || recordViewedEvent.Type == "Lead" || recordViewedEvent.Type == "Contact")
            {
                Application.Current.Dispatcher?.InvokeAsync(() =>
                {
                    UpdateRecentContactsOrder(recordViewedEvent.Id);
                });
            }
        }


        /// <summary>
        /// Converts a full contact record into the matching detail model, checking company first,
        /// then person, then lead. Any other record returns null, which makes ShowDetail stop
        /// without opening a view.
        /// </summary>
        public static IContactModel ContactToIContactModel(IContact item, ContactRepository contactRepository)
        {
            IContactModel model = null;
            if (item.IsCompany())
            {
                model = new Account(item as Company, contactRepository);
            }
            else if (item.IsPerson())
            {
                model = new Contact(item as Person, contactRepository);
            }
            else if (item.IsLead())
            {
                model = new Lead(item as Shared.Models.Model.Lead, contactRepository);
            }
            else
            {
                //assume a merged contact
                item.IsMergedContact();
            }

            return model;
        }
    }
}
