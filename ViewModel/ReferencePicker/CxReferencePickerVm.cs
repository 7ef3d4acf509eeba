/*
 * Drives a picker where the user chooses a referenced record from tabs, one per referenceable
 * object type: contacts, accounts, leads, opportunities, users or configured custom objects. The
 * constructor checks the types, groups already-selected references by type, and wires a throttled
 * search stream and a serial queue for resolving references. Init must then be called to build the
 * tabs on the dispatcher and load each tab's items in turn. Each tab gets loader and search
 * delegates that first turn optional formula-based filter conditions into plain values and then
 * query the matching repository. Choosing an item, creating a record or cancelling all call Unlink
 * and then report through NotifyClose, which gets null on cancel.
 */
using Microsoft.Expression.Interactivity.Core;
using Shared;
using Shared.Constants;
using Shared.DbConfig;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using Shared.Models.Model;
using Shared.Repos;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ViewModel.Edit;
using ViewModel.Lists;
using ViewModel.Lists.ListItems;
using ViewModel.Models.Contact;
using ViewModel.Models.Interface;

namespace ViewModel.ReferencePicker
{
    public class CxReferencePickerVm : SalesflowAwareVm, IEditor
    {
        /// <summary>
        /// Result handed to NotifyClose when a record is chosen or created. It pairs the loaded
        /// object with the ReferenceObject built from it by ConvertToReferenceObject.
        /// </summary>
        public class CxReferenceBundle
        {
            public CxReferenceBundle(CruxObject amo, ReferenceObject referenceObject)
            {
                Amo = amo;
                ReferenceObject = referenceObject;
            }

            public ReferenceObject ReferenceObject { get; }
            public CruxObject Amo { get; }
        }

        private ICommand _cmdCancel;
        private ICommand _cmdCreate;
        private CxReferenceListFilter _filter;
        private CxReferenceListFilter[] _filters;
        private CxReferenceListFilter _searchResults;
        private SearchVm _search;
        private string _header;
        /// <summary>
        /// Already-chosen references keyed by their reference object type. It starts empty and the
        /// constructor replaces it only when a selection is passed in, so it is never null. It
        /// picks the first tab shown in Init and seeds each tab's SelectedIds.
        /// </summary>
        private readonly Dictionary<string, List<ReferenceObject>> _currentlySelectedGroup = new Dictionary<string, List<ReferenceObject>>();
        protected string Division { get; }
        private readonly IEnumerable<string> _referenceableTypes;
        /// <summary>
        /// Optional filter trees keyed by object type. The whole dictionary may be null, and every
        /// use guards it with ?. . A "Contact" entry also changes which identifier
        /// ConvertToReferenceObject returns for contacts.
        /// </summary>
        private readonly Dictionary<string, ReferenceFilterNode> _filterConditions;
        /// <summary>
        /// Context in which EvaluateFilters evaluates each leaf's formula.
        /// </summary>
        private readonly Shared.Formula.FormulaFieldContext _formulaContext;
        /// <summary>
        /// Metadata per object type name, filled lazily through GetMetadata and CacheMetadata.
        /// </summary>
        private readonly Dictionary<string, MetadataObject> _metadataCache;
        /// <summary>
        /// Index of the first Opportunity list definition whose view contexts include "picker", or
        /// -1 when none does. It is set while the Opportunity tab is built and read later by that
        /// tab's predicate.
        /// </summary>
        private int _activeOpportunityListFilter = 0;
        protected ICommand cmdConfirm;


        /// <summary>
        /// Receives the outcome: null on cancel, a bundle when an item is selected or created.
        /// </summary>
        public Action<CxReferenceBundle> NotifyClose;
        /// <summary>
        /// Queue of cold resolver tasks produced by QueueResolver. The constructor's subscription
        /// starts each one and waits on it before taking the next.
        /// </summary>
        protected Subject<Task> ResolverTasks { get; }
        protected ViewModelMaker VmMaker { get; }
        protected IVelririxLogger Logger { get; private set; }

        public CxReferenceListFilter[] Filters {
            get { return _filters; }
            set {
                if (Equals(value, _filters)) return;
                _filters = value;
                OnPropertyChanged(nameof(Filters));
            }
        }

        /// <summary>
        /// Selecting a tab clears IsSelected on the old tab, sets it on the new one and copies the
        /// new tab's search placeholder into Search. Search must therefore exist before a non-null
        /// tab is assigned; the constructor creates it before Init can run.
        /// </summary>
        public CxReferenceListFilter Filter {
            get { return _filter; }
            set {
                if (value == _filter) return;
                if (_filter != null) _filter.IsSelected = false;
                _filter = value;
                if (_filter != null) {
                    _filter.IsSelected = true;
                    Search.Placeholder = _filter.SearchPlaceholder;
                }
                OnPropertyChanged(nameof(Filter));
            }
        }

        /// <summary>
        /// Latest search result list for the selected tab. PerformSearch sets it to null when the
        /// term is blank.
        /// </summary>
        public CxReferenceListFilter SearchResults {
            get { return _searchResults; }
            set {
                if (Equals(value, _searchResults)) return;
                _searchResults = value;
                OnPropertyChanged(nameof(SearchResults));
            }
        }

        public SearchVm Search {
            get { return _search; }
            set {
                if (Equals(value, _search)) return;
                _search = value;
                OnPropertyChanged(nameof(Search));
            }
        }

        public string Header {
            get { return _header; }
            set {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public ICommand CmdConfirm {
            get { return cmdConfirm; }
            set {
                if (Equals(value, cmdConfirm)) return;
                cmdConfirm = value;
                OnPropertyChanged(nameof(CmdConfirm));
            }
        }

        public ICommand CmdCancel {
            get { return _cmdCancel; }
            set {
                if (Equals(value, _cmdCancel)) return;
                _cmdCancel = value;
                OnPropertyChanged(nameof(CmdCancel));
            }
        }

        public ICommand CmdCreate {
            get { return _cmdCreate; }
            set {
                if (Equals(value, _cmdCreate)) return;
                _cmdCreate = value;
                OnPropertyChanged(nameof(CmdCreate));
            }
        }

        public bool AllowMultiSelect { get; protected set; }
        /// <summary>
        /// Built fresh on each read: a default-mode context chained to the previous one that
        /// carries the referenceable types. OnCreateClicked passes it to the create form.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => new SalesflowContext(PreviousSalesflowContext, Shared.Salesflow.Context.Mode.Default, _referenceableTypes.ToList(), null);

        /// <summary>
        /// Throws when no referenceable type is given. fieldName becomes the header and falls back
        /// to the "PickReference" resource. currentlySelected may be null. Nothing is loaded here;
        /// Init does that.
        /// </summary>
        public CxReferencePickerVm(string division, IServiceInteractions serviceInteractions, IViewModelStack vmStack, SalesflowContext previousContext, IEnumerable<string> referenceableType, string fieldName, Dictionary<string, ReferenceFilterNode> filterConditions, FormulaFieldContext formulaContext, IReadOnlyCollection<ReferenceObject> currentlySelected) : base(serviceInteractions, vmStack, previousContext) {
            Logger = ServiceInterface.LogFactory.Create<CxReferencePickerVm>(this);
            _metadataCache = new Dictionary<string, MetadataObject>();

            _filterConditions = filterConditions;
            _formulaContext = formulaContext;

            _referenceableTypes = referenceableType;
            if(_referenceableTypes == null || !_referenceableTypes.Any()) {
                Logger.Debug("referenceableType is null or empty", ".ctor");
                throw new Exception("referenceableType is null or empty");
            }

            if(currentlySelected != null) {
                // Grouping by GetReferenceObjectType lets CreateFilters look up each tab's chosen
                // identifiers by type. For example, two references of one type and one of another
                // give two lists, holding two entries and one.
                _currentlySelectedGroup = currentlySelected.GroupBy(s => s.GetReferenceObjectType()).ToDictionary(g => g.Key, g => g.ToList());
            }

            // Cancel unlinks first and then reports null, the same order the select and create
            // paths use.
            CmdCancel = new ActionCommand(() => {
                Unlink();
                NotifyClose?.Invoke(null);
            });

            VmMaker = new ViewModelMaker(serviceInteractions, vmStack, PreviousSalesflowContext);

            Division = division;
            Header = fieldName ?? Application.Current.Resources["PickReference"]?.ToString();
            CmdCreate = new ActionCommand(OnCreateClicked);

            Search = new SearchVm { Placeholder = GetLocalizedString("StrSearch") };
            // Terms are throttled, so a search runs only for the last term after 200 ms without a
            // change: typing "a", "ab", "abc" quickly searches once, for "abc". Results are
            // handled on the dispatcher because PerformSearch sets a bound property.
            Search.SearchChange
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOnDispatcher()
                .Subscribe(PerformSearch);

            // Each queued task is started on the default scheduler and waited on inside the
            // subscriber. Rx delivers one item at a time to an observer, so resolves run one after
            // another, never in parallel.
            ResolverTasks = new Subject<Task>();
            ResolverTasks
                .ObserveOn(TaskPoolScheduler.Default)
                .Subscribe(x => {
                    x.Start(TaskScheduler.Default);
                    x.Wait();
                });
        }

        /// <summary>
        /// Must be called after construction to build and load the tabs. The work is posted from a
        /// pool thread to the UI dispatcher, so the call returns before loading finishes.
        /// </summary>
        public void Init() {

            Logger = ServiceInterface.LogFactory.Create<CxReferencePickerVm>(this);

            _ = Task.Run(async () => {

                await Application.Current.Dispatcher.InvokeAsync(async () => {
                    CxReferenceListFilter[] filters = CreateFilters();

                    // Every tab gets a selection callback that makes it the current Filter.
                    foreach(CxReferenceListFilter x in filters) {
                        x.SetSelectCmd(arg => Filter = arg as CxReferenceListFilter);
                    }

                    Filters = filters;

                    // When a selection was passed in, this opens the tab for the type of the first
                    // group the dictionary yields. It falls back to the first tab when no tab has
                    // that type.
                    if(_currentlySelectedGroup != null && _currentlySelectedGroup.Any()) {
                        string refType = _currentlySelectedGroup.First().Key;
                        Filter = Filters.FirstOrDefault(x => x.ReferenceType == refType) ?? Filters.FirstOrDefault();
                    } else {
                        Filter = filters[0];
                    }

                    // Tabs load one at a time, all on the dispatcher: the first tab, then the rest
                    // in order, each awaited before the next starts.
                    await filters[0].LoadItems();
                    filters[0].Init(arg => Filter = arg as CxReferenceListFilter);

                    for(int i = 1; i < filters.Length; i++) {
                        await _filters[i].LoadItems();
                        _filters[i].Init(arg => Filter = arg as CxReferenceListFilter);
                    }
                });
            });
        }

        /// <summary>
        /// Builds one tab per referenceable type, in the given order. Each tab gets a list loader,
        /// a single-item loader and a search delegate bound to its type and optional filter tree.
        /// It also gets a predicate that keeps only non-removed items of the matching kind.
        /// </summary>
        private CxReferenceListFilter[] CreateFilters() {
            ICustomizationsProvider customizations = ServiceInterface.CustomizationsProvider;
            IDbConfigProvider dbConfig = ServiceInterface.DbConfigProvider;
            List<CxReferenceListFilter> filters = new List<CxReferenceListFilter>();

            // Identifiers of the already-chosen references of one type, or an empty set when none
            // were chosen.
            HashSet<string> GetCurrentlySelectedItems(string referenceableType) {
                if(!_currentlySelectedGroup.ContainsKey(referenceableType)) {
                    return new HashSet<string>();
                }
                
                return _currentlySelectedGroup[referenceableType].Select(r => r.GetIdentifier()).ToHashSet();
            }

            foreach(string referenceableType in _referenceableTypes) {
                ReferenceFilterNode filter = null;
                // isFiltered is false both when no conditions were given and when the type has no
                // entry; filter stays null in either case.
                bool isFiltered = _filterConditions?.TryGetValue(referenceableType, out filter) ?? false;

                switch(referenceableType) {
                    // Contacts, accounts and leads share the contact item type and repository.
                    // Their predicates differ only in IsPerson, IsCompany or IsLead.
                    case "Contact":
                        // Index takes the current count, so indices stay dense even when a type
                        // gets no tab. For the types Contact, an unconfigured custom type and
                        // Account, the two tabs get indices 0 and 1.
                        filters.Add(new CxReferenceListFilter(LoadItems(referenceableType, filter), LoadItem, SearchItems(referenceableType, filter)) {
                            Header = GetLocalizedString("StrContacts"),
                            ReferenceType = "Contact",
                            Id = "Contacts",
                            Index = filters.Count,
                            NoItemText = GetLocalizedString("RefTxtNoContactFound"),
                            CreateButtonText = GetLocalizedString("StrAddContact"),
                            AllowCreate = CreateEditViewAction.IsCreatable("Contact", true, customizations, dbConfig),
                            SearchPlaceholder = GetLocalizedString("StrSearchContact"),
                            Filter = x => Cast(x, out CxContactListItemVm vm) && !vm.IsRemoved && vm.IsPerson,
                            OnActivated = () => { },
                            SelectedIds = GetCurrentlySelectedItems(referenceableType),
                            IsFiltered = isFiltered
                        });

                        break;
                    case "Account":
                        filters.Add(new CxReferenceListFilter(LoadItems(referenceableType, filter), LoadItem, SearchItems(referenceableType, filter)) {
                            Header = GetLocalizedString("StrAccounts"),
                            ReferenceType = "Account",
                            Id = "Accounts",
                            Index = filters.Count,
                            NoItemText = GetLocalizedString("RefTxtNoAccountFound"),
                            CreateButtonText = GetLocalizedString("StrAddAccount"),
                            AllowCreate = CreateEditViewAction.IsCreatable("Account", true, customizations, dbConfig),
                            SearchPlaceholder = GetLocalizedString("StrSearchAccount"),
                            Filter = x => Cast(x, out CxContactListItemVm vm) && !vm.IsRemoved && vm.IsCompany,
                            OnActivated = () => { },
                            SelectedIds = GetCurrentlySelectedItems(referenceableType),
                            IsFiltered = isFiltered
                        });
                        break;
                    case "Lead":
                        filters.Add(new CxReferenceListFilter(LoadItems(referenceableType, filter), LoadItem, SearchItems(referenceableType, filter)) {
                            Header = GetLocalizedString("StrLeads"),
                            ReferenceType = "Lead",
                            Id = "Leads",
                            Index = filters.Count,
                            NoItemText = GetLocalizedString("RefTxtNoLeadFound"),
                            CreateButtonText = GetLocalizedString("StrAddLead"),
                            AllowCreate = CreateEditViewAction.IsCreatable("Lead", true, customizations, dbConfig),
                            SearchPlaceholder = GetLocalizedString("StrSearchLead"),
                            Filter = x => Cast(x, out CxContactListItemVm vm) && !vm.IsRemoved && vm.IsLead,
                            OnActivated = () => { },
                            SelectedIds = GetCurrentlySelectedItems(referenceableType),
                            IsFiltered = isFiltered
                        });
                        break;
                    case "Opportunity":
                        List<OpportunityDefinition> opportunityListDefns = dbConfig.GetStandardObjectConfig("Opportunity").ListFilters;
                        // FindIndex gives -1 when no definition lists "picker". In that case the
                        // predicate below drops only removed opportunities.
                        _activeOpportunityListFilter = opportunityListDefns.FindIndex(i => i.ViewContexts.Contains("picker"));

                        Predicate<object> filterPredicate;

                        if(_activeOpportunityListFilter == -1) {
                            filterPredicate = x => Cast(x, out CxOpportunityListItemVm vm) && !vm.IsRemoved;
                        } else {
                            // The lambda reads the field each time it runs, so it uses the index
                            // stored above.
                            filterPredicate = x => Cast(x, out CxOpportunityListItemVm vm) && !vm.IsRemoved && vm.Amo.InList(_activeOpportunityListFilter);
                        }

                        filters.Add(new CxReferenceListFilter(LoadItems(referenceableType, filter), LoadItem, SearchItems(referenceableType, filter)) {
                            Header = GetLocalizedString("Oppty_Opportunities"),
                            ReferenceType = "Opportunity",
                            Id = "Opportunity",
                            Index = filters.Count,
                            NoItemText = GetLocalizedString("RefTxtNoOpportunityFound"),
                            CreateButtonText = GetLocalizedString("StrAddOpportunity"),
                            AllowCreate = CreateEditViewAction.IsCreatable("Opportunity", true, customizations, dbConfig),
                            SearchPlaceholder = GetLocalizedString("Oppty_SearchOpportunities"),
                            Filter = filterPredicate,
                            OnActivated = () => { },
                            SelectedIds = GetCurrentlySelectedItems(referenceableType),
                            IsFiltered = isFiltered
                        });
                        break;
                    default:
                        // The user type is checked before the custom-object lookup, so it never
                        // reaches the configuration branch below.
                        if(referenceableType == SharedConstants.META_USER) {
                            filters.Add(new CxReferenceListFilter(LoadItems(referenceableType, filter), LoadItem, SearchItems(referenceableType, filter)) {
                                Header = GetLocalizedString("StrCapsUsers"),
                                ReferenceType = SharedConstants.META_USER,
                                Id = "User",
                                Index = filters.Count,
                                NoItemText = GetLocalizedString("RefTxtNoUserFound"),
                                CreateButtonText = string.Empty,
                                AllowCreate = false,
                                SearchPlaceholder = GetLocalizedString("StrSearchUser"),
                                Filter = x => Cast(x, out CxUserListItemVm vm) && !vm.IsRemoved,
                                OnActivated = () => { },
                                SelectedIds = GetCurrentlySelectedItems(referenceableType),
                                IsFiltered = isFiltered
                            });
                            break;
                        }

                        // Any other type needs a custom object configuration, and a type without
                        // one gets no tab. Its texts come from the configured labels, not from
                        // resources, and its predicate accepts every item.
                        CustomObjectConfig customObjectConfig = ServiceInterface.DbConfigProvider.GetCustomObjectConfig(referenceableType);
                        if(customObjectConfig != null) {
                            filters.Add(new CxReferenceListFilter(LoadItems(referenceableType, filter), LoadItem, SearchItems(referenceableType, filter)) {
                                Header = customObjectConfig.PluralLabel,
                                ReferenceType = customObjectConfig.Type,
                                Id = customObjectConfig.Type,
                                Index = filters.Count,
                                NoItemText = $"No {customObjectConfig.PluralLabel} found",
                                CreateButtonText = $"Add {customObjectConfig.Label}",
                                AllowCreate = customObjectConfig.IsCreateable,
                                SearchPlaceholder = $"Search {customObjectConfig.PluralLabel}",
                                Filter = x => true,
                                OnActivated = () => { },
                                SelectedIds = GetCurrentlySelectedItems(referenceableType),
                                IsFiltered = isFiltered
                            });
                        }
                        break;
                }
            }

            return filters.ToArray();
        }

        /// <summary>
        /// Returns a deferred loader for one type. Each call first evaluates the filter tree; if
        /// that throws, the error is logged and the load runs unfiltered for the division. With a
        /// filter, the repository's filtered List is used; without one, the division-wide List is
        /// used.
        /// </summary>
        protected Func<Task<CxObservableList<CxListItemVm>>> LoadItems(string objectType, ReferenceFilterNode filter) {
            return async () => {
                ReferenceFilterNode parsedFilter;
                try {
                    parsedFilter = filter != null
                        ? await EvaluateFilters(filter)
                        : null;
                } catch (Exception ex) {
                    parsedFilter = null;
                    Logger.Error("Error evaluating filter conditions", ex, nameof(LoadItems));
                }

                // Contacts, accounts and leads go to the contact repository with their type, and
                // opportunities and users go to their own repositories. Every other type falls
                // through to the custom object path after the switch.
                switch (objectType) {
                    case "Contact":
                    case "Account":
                    case "Lead":
                        IEnumerable<CxContact> contacts = parsedFilter == null
                            ? await ServiceInterface.AmoRuntime.ContactRepo.List(Division, objectType)
                            : await ServiceInterface.AmoRuntime.ContactRepo.List(parsedFilter, objectType);

                        return new CxObservableList<CxListItemVm>(contacts.Select(Map).ToArray());
                    case "Opportunity":
                        IEnumerable<CxOpportunity> opportunities = parsedFilter == null 
                            ? await ((CxBaseRepo<CxOpportunity>)ServiceInterface.AmoRuntime.OpportunityRepo).List(Division)
                            : await ServiceInterface.AmoRuntime.OpportunityRepo.List(parsedFilter);

                        return new CxObservableList<CxListItemVm>(opportunities.Select(Map).ToArray());
                    default:
                        if(objectType == SharedConstants.META_USER) {
                            IEnumerable<CxUser> users = parsedFilter == null
                                ? await ((CxBaseRepo<CxUser>)ServiceInterface.AmoRuntime.UserRepo).List(Division)
                                : await ServiceInterface.AmoRuntime.UserRepo.List(parsedFilter);

                            return new CxObservableList<CxListItemVm>(users.Select(Map).ToArray());
                        }
                        break;
                }

                // The configuration is looked up once per load and shared by every mapped item.
                CustomObjectConfig config = ServiceInterface.DbConfigProvider.GetCustomObjectConfig(objectType);

                IEnumerable<CxCustomObject> results = parsedFilter == null
                    ? await ServiceInterface.AmoRuntime.CustomObjectRepo.List(objectType, Division)
                    : await ServiceInterface.AmoRuntime.CustomObjectRepo.List(parsedFilter, objectType);
                return new CxObservableList<CxListItemVm>(results.Select(x => Map(x, config)).ToArray());
            };
        }

        /// <summary>
        /// Returns a deferred search for one type. Without a filter tree, the repository's Search
        /// runs with the division and term. With one, the term is wrapped in a SEARCH leaf, ANDed
        /// with the evaluated tree, and the filtered List runs instead. If evaluation throws, the
        /// error is logged and the plain Search runs.
        /// </summary>
        protected Func<string, Task<CxObservableList<CxListItemVm>>> SearchItems(string objectType, ReferenceFilterNode filter) {
            return async term => {

                ReferenceFilterNode parsedFilter = null;
                try {
                    parsedFilter = filter != null
                        ? new ReferenceFilterNode {
                            Operator = "AND",
                            Children = new ReferenceFilterNode[2] {
                                    new ReferenceFilterNode {
                                        // The SEARCH leaf carries the raw term as Right and is not
                                        // passed through EvaluateFilters, so the term is never
                                        // read as a formula.
                                        Left = null,
                                        Operator = "SEARCH",
                                        Right = term
                                    },
                                    await EvaluateFilters(filter)
                                }
                        }
                        : null;
                } catch (Exception ex) {
                    parsedFilter = null;
                    Logger.Error("Error evaluating filter conditions", ex, nameof(SearchItems));
                }

                switch (objectType) {
                    case "Contact":
                    case "Account":
                    case "Lead":
                        IEnumerable<CxContact> contacts = parsedFilter == null
                            ? await ServiceInterface.AmoRuntime.ContactRepo.Search(Division, term, objectType)
                            : await ServiceInterface.AmoRuntime.ContactRepo.List(parsedFilter, objectType);

                        return new CxObservableList<CxListItemVm>(contacts.Select(Map).ToArray());
                    case "Opportunity":
                        IEnumerable<CxOpportunity> opportunities = parsedFilter == null
                            ? await ((CxBaseRepo<CxOpportunity>)ServiceInterface.AmoRuntime.OpportunityRepo).Search(Division, term)
                            : await ServiceInterface.AmoRuntime.OpportunityRepo.List(parsedFilter);

                        return new CxObservableList<CxListItemVm>(opportunities.Select(Map).ToArray());
                    default:
                        if(objectType == SharedConstants.META_USER) {
                            IEnumerable<CxUser> users = parsedFilter == null
                                ? await ((CxBaseRepo<CxUser>)ServiceInterface.AmoRuntime.UserRepo).Search(Division, term)
                                : await ServiceInterface.AmoRuntime.UserRepo.List(parsedFilter);

                            return new CxObservableList<CxListItemVm>(users.Select(Map).ToArray());
                        }
                        break;
                }

                CustomObjectConfig config = ServiceInterface.DbConfigProvider.GetCustomObjectConfig(objectType);

                IEnumerable<CxCustomObject> results = parsedFilter == null
                    ? await ServiceInterface.AmoRuntime.CustomObjectRepo.Search(objectType, Division, term)
                    : await ServiceInterface.AmoRuntime.CustomObjectRepo.List(parsedFilter, objectType);

                return new CxObservableList<CxListItemVm>(results.Select(x => Map(x, config)).ToArray());
            };
        }

        /// <summary>
        /// Loads one item by reference through the uncached resolve, returning null when nothing
        /// resolves. Each tab gets this as its single-item loader.
        /// </summary>
        private async Task<CxListItemVm> LoadItem(AmoReference reference) {
            CruxObject amo = await ServiceInterface.AmoRuntime.ResolveUnCached(reference);

            return amo == null
                ? null
                : Map(amo);
        }

        /// <summary>
        /// Wraps a loaded object in the list item type for its kind. Each item gets GetMetadata,
        /// QueueResolver and a callback that resolves the chosen reference and passes it to
        /// ItemSelected. Unknown kinds map to null.
        /// </summary>
        private CxListItemVm Map(CruxObject amo) {
            switch(amo) {
                case CxContact contact:
                    return new CxContactListItemVm(contact, ServiceInterface, GetMetadata, QueueResolver, async r => {
                        ItemSelected(await ResolveReference(r));
                    }, true);
                case CxOpportunity opportunity:
                    return new CxOpportunityListItemVm(opportunity, GetMetadata, QueueResolver, async r => {
                        ItemSelected(await ResolveReference(r));
                    }, false, true);
                case CxUser user:
                    return new CxUserListItemVm(user, GetMetadata, QueueResolver, async r => {
                        ItemSelected(await ResolveReference(r));
                    }, true);
                // Custom objects look up their configuration by metadata type on every call,
                // unlike the overload below, which receives it.
                case CxCustomObject custom:
                    CustomObjectConfig customObjectConfig = ServiceInterface.DbConfigProvider.GetCustomObjectConfig(amo.GetAppMetadataType());
                    return new CxCustomListItemVm(custom, customObjectConfig, null, ServiceInterface, GetMetadata, QueueResolver, async r => {
                        ItemSelected(await ResolveReference(r));
                    }, true) {
                        SearchGroup = customObjectConfig.PluralLabel
                    };
            }

            return null;
        }

        /// <summary>
        /// Used by the loaders and searches, which fetch the configuration once per result set.
        /// SearchGroup takes the plural label.
        /// </summary>
        private CxListItemVm Map(CxCustomObject amo, CustomObjectConfig config) {
            return new CxCustomListItemVm(amo, config, null, ServiceInterface, GetMetadata, QueueResolver, async r => {
                ItemSelected(await ResolveReference(r));
            }, true) {
                SearchGroup = config.PluralLabel
            };
        }

        /// <summary>
        /// Type test used by the tab predicates. It returns true with the cast item, or false with
        /// the default value, so an item of another type simply fails the predicate.
        /// </summary>
        protected bool Cast<TListItemVm>(object o, out TListItemVm obj) {
            if(o is TListItemVm vm) {
                obj = vm;
                return true;
            }

            obj = default(TListItemVm);
            return false;
        }

        /// <summary>
        /// async void because it is the Rx subscriber. A blank or whitespace term clears
        /// SearchResults. Otherwise the search runs on the tab selected when the term arrives,
        /// captured before awaiting.
        /// </summary>
        protected async void PerformSearch(string term) {
            if(string.IsNullOrWhiteSpace(term)) {
                SearchResults = null;
                return;
            }

            CxReferenceListFilter filter = Filter;
            if(filter == null)
                return;

            SearchResults = await filter.PerformSearch(term);
        }

        /// <summary>
        /// Creates a task completion source with a task to resolve a reference object 
        /// and add the task to the task queue service.
        /// </summary>
        /// <param name="reference">The reference object to be resolved.</param>
        /// <returns>A task containing the resolved object</returns>
        protected Task<CruxObject> QueueResolver(AmoReference reference) {
            // The completion source lets the caller await a result from a cold task that only the
            // ResolverTasks subscriber starts.
            TaskCompletionSource<CruxObject> completer = new TaskCompletionSource<CruxObject>();

            Task task = new Task(() => {
                try {
                    // Waits synchronously on the async resolve inside the queued task, which keeps
                    // one resolve at a time. Exceptions reach the returned task through
                    // SetException instead of escaping the queued task.
                    CruxObject result = ResolveReference(reference).GetAwaiter().GetResult();
                    completer.SetResult(result);
                } catch (Exception ex) {
                    completer.SetException(ex);
                }
            });

            ResolverTasks.OnNext(task);

            return completer.Task;
        }

        /// <summary>
        /// Async wrapper around the runtime's resolve. Item selection callbacks and queued resolves
        /// both use it.
        /// </summary>
        protected async Task<CruxObject> ResolveReference(AmoReference r) {
            return await ServiceInterface.AmoRuntime.ResolveReference(r);
        }

        /// <summary>
        /// Rewrites a filter tree so every leaf holds a plain value. AND, OR and NOT nodes are
        /// rebuilt with their children evaluated in order. Any other operator marks a leaf, whose
        /// Right is parsed as formula text and evaluated against the formula context. A formula
        /// error throws, and the loader and search delegates catch it.
        /// </summary>
        protected async Task<ReferenceFilterNode> EvaluateFilters(ReferenceFilterNode node) {
            switch(node.Operator) {
                case "AND":
                case "OR":
                case "NOT":
                    List<ReferenceFilterNode> node_children = new List<ReferenceFilterNode>();

                    foreach(ReferenceFilterNode child in node.Children) {
                        ReferenceFilterNode children_node = await EvaluateFilters(child);
                        node_children.Add(children_node);
                    }

                    return new ReferenceFilterNode {
                        Operator = node.Operator,
                        Left = node.Left,
                        Children = node_children.ToArray()
                    };
                default:
                    // Right may be null; its string form, or null, is what the formula engine
                    // parses.
                    FormulaEngine.Engine.Result response = await FormulaEngine.Engine.VelririxFormula.From(node.Right?.ToString(), false).EvaluateAsync(_formulaContext);
                    if(response.Error != null) {
                        throw new Exception(response.Message());
                    }

                    // Object-like results are reduced to identifiers: an AmoReference to its
                    // Identifier, a loaded object to its Id, a ReferenceObject to GetIdentifier().
                    // A null result becomes null, and any other value is kept as is. For example,
                    // a formula yielding a loaded object with Id "X" gives a leaf whose Right is
                    // "X".
                    object val = response?.Value is AmoReference reference
                        ? reference.Identifier
                        : response?.Value is CruxObject amo
                            ? amo.Id
                            : response?.Value is ReferenceObject reference2
                                ? reference2.GetIdentifier()
                                : (response.IsNull()
                                    ? null
                                    : response.Value);
                    // Operator and Left are copied, so only Right differs between the input leaf
                    // and the output.
                    return new ReferenceFilterNode {
                        Operator = node.Operator,
                        Left = node.Left,
                        Right = val
                    };
            }
        }

        /// <summary>
        /// Creates an empty record of the selected tab's type, makes the current user its owner and
        /// opens it in an edit form pushed onto the view model stack. async void because it is
        /// bound to an ActionCommand.
        /// </summary>
        private async void OnCreateClicked() {
            CxReferenceListFilter filter = Filter;
            if(filter == null)
                return;

            CruxObject amo;

            switch (filter.ReferenceType) {
                case "Contact":
                case "Account":
                case "Lead":
                    CxContact contact = await ServiceInterface.AmoRuntime.ContactRepo.CreateEmpty(filter.ReferenceType);
                    amo = contact;
                    break;
                case "Opportunity":
                    CxOpportunity opportunity = await ServiceInterface.AmoRuntime.OpportunityRepo.CreateEmpty();
                    amo = opportunity;
                    break;
                default:
                    // Types other than contact, account, lead and opportunity need a custom object
                    // configuration. There is no user branch, and the users tab has AllowCreate
                    // false.
                    if(ServiceInterface.DbConfigProvider.GetCustomObjectConfig(filter.ReferenceType) == null) {
                        throw new Exception("Invalid object type to create");
                    } else {
                        CxCustomObject custom = await ServiceInterface.AmoRuntime.CustomObjectRepo.CreateEmpty(filter.ReferenceType);
                        amo = custom;
                    }
                    break;
            }

            CxUser currentUser = ServiceInterface.AmoRuntime.CurrentUser;
            // The owner is set twice: the remote id as a string and the user as a reference.
            amo.SetValue(SharedConstants.FIELD_OWNERID, currentUser.RemoteId, "string");
            amo.SetValue(SharedConstants.FIELD_OWNERID_VELRIRIX, currentUser.ToAmoReference(), "reference");

            CxForm form = new CxForm(amo, true, ViewModelStack, CurrentSalesflowContext, ServiceInterface, null);
            form.Init(null);
            // The form reports whether a record was saved, and the stack is popped either way.
            // Only a saved record closes the picker, with a bundle for the new object.
            form.NotifyClose += wasItemCreated => {
                ViewModelStack.Pop(wasItemCreated);
                if(wasItemCreated) {
                    Unlink();
                    NotifyClose?.Invoke(new CxReferenceBundle(amo, ConvertToReferenceObject(amo)));
                }
            };
            ViewModelStack.Push(form);
        }

        /// <summary>
        /// Turns a newly created field-value provider into a reference. A Contact is referenced by
        /// its merged contact record id and display name, and throws when that id is missing.
        /// Anything else uses its own AsReferenceObject.
        /// </summary>
        protected static ReferenceObject ConvertNewItemToReferenceObject(IFieldValueProvider newItem) {
            switch(newItem) {
                case Contact contact:
                    AbstractContact abstractContact = contact.GetAbstractContact();
                    string mergedContactRecordId = abstractContact.GetMergedContactRecordId();

                    return mergedContactRecordId != null
                        ? new ReferenceObject(abstractContact.GetDisplayName(), contact.MetaDataTypeName, mergedContactRecordId)
                        : throw new Exception("Merged Contact missing from newly created contact");
                default:
                    return newItem.AsReferenceObject();
            }
        }

        /// <summary>
        /// Called from every item callback set up in Map, and can be overridden. It unlinks before
        /// notifying, as cancel does.
        /// </summary>
        protected virtual void ItemSelected(CruxObject amo) {
            Unlink();
            NotifyClose?.Invoke(new CxReferenceBundle(amo, ConvertToReferenceObject(amo)));
        }

        /// <summary>
        /// Returns null for null. A contact's identifier is its Id when Contact filter conditions
        /// exist. Otherwise a person gives MergedParent, or its Id when that is null, and a
        /// non-person gives its Id. For example, a person with Id "C" and MergedParent "P" and no
        /// Contact filter gives "P". Other objects use their Id.
        /// </summary>
        protected ReferenceObject ConvertToReferenceObject(CruxObject amo) {
            if(amo != null) {
                switch (amo) {
                    case CxContact contact:
                        if(_filterConditions?.ContainsKey("Contact") ?? false) {
                            return new ReferenceObject(amo.Display, amo.GetAppMetadataType(), amo.Id);
                        }
                        else {
                            return new ReferenceObject(amo.Display, amo.GetAppMetadataType(), contact.IsPerson
                                ? contact.MergedParent ?? contact.Id
                                : amo.Id
                            );
                        }
                    default:
                        return new ReferenceObject(amo.Display, amo.GetAppMetadataType(), amo.Id);
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Reads a string resource from the application resources, or null when the key yields no
        /// value.
        /// </summary>
        protected string GetLocalizedString(string key) {
            return Application.Current.Resources[key]?.ToString();
        }

        /// <summary>
        /// Fetches metadata and stores it, replacing any earlier entry for the type.
        /// </summary>
        protected MetadataObject CacheMetadata(string type) {
            return _metadataCache[type] = ServiceInterface.MetadataProvider.GetObjectMetadata(type);
        }

        /// <summary>
        /// Checks the cache first, and a miss loads once through CacheMetadata. Map passes this to
        /// each list item.
        /// </summary>
        protected MetadataObject GetMetadata(string type) {
            if(_metadataCache.TryGetValue(type, out MetadataObject metadata)) {
                return metadata;
            }

            return CacheMetadata(type);
        }

        /// <summary>
        /// Called before every NotifyClose in this class. It clears the cancel and create commands,
        /// raising change notifications, and disposes the search change stream that feeds
        /// PerformSearch.
        /// </summary>
        public virtual void Unlink() {
            CmdCancel = null;
            CmdCreate = null;
            Search.SearchChange.Dispose();
        }
    }
}
