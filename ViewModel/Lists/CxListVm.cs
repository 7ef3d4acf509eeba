/*
 * Generic base for list screens. Subclasses supply the logger, item loading, filters, the default
 * filter and search, and this class wires them together. Init must run after construction: on the
 * UI dispatcher it loads Store, subscribes to app events, initializes the filters and selects the
 * default one. Search text is throttled, and only the latest term may publish results. Reference
 * resolutions are queued through a subject and run one at a time on the task pool. App events
 * reach the virtual hooks until Observe(false) or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Shared;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using ViewModel.Lists.ListItems;
using ViewModel.Models;
using ViewModel.Salesflow;

namespace ViewModel.Lists
{
    public abstract class CxListVm<TListItemVm, TAmo> : SalesflowAwareVm, INavigationActionsProvider, IDataObserver, IDisposable, ISalesflowPromptHolder
        where TListItemVm : CxListItemVm where TAmo : CruxObject
    {
        private CxListFilter _filter;
        private CxListFilter[] _filters;
        private SalesflowPromptVm _salesflowPrompt;
        private CxListFilter _searchResults;
        private SearchVm _search;
        /// <summary>
        /// Per-type metadata. CacheMetadata always replaces an entry, while GetMetadata fetches
        /// only on a miss.
        /// </summary>
        private readonly Dictionary<string, MetadataObject> _metadataCache;
        private IDisposable _dataObserver;
        private SnackbarVm _snackbar;
        /// <summary>
        /// Latest search term. It is written on the throttled search thread and read on the
        /// dispatcher to drop stale results, hence volatile.
        /// </summary>
        private volatile string _searchTerm;
        protected abstract Shared.IVelririxLogger CreateLogger();

        protected abstract Task<object[]> LoadItems();
        protected abstract CxListFilter[] CreateFilters();
        protected abstract CxListFilter GetDefaultFilter();
        protected abstract Task<IEnumerable<TListItemVm>> GetSearchResult(string term);

        protected Shared.IVelririxLogger Logger { get; private set; }
        /// <summary>
        /// Unstarted tasks pushed by QueueResolver; the constructor's subscription starts and waits
        /// on each one.
        /// </summary>
        protected Subject<Task> ResolverTasks { get; }
        protected IViewModelStack VmStack { get; }

        protected ViewModelMaker VmMaker { get; }

        protected string Division { get; }

        /// <summary>
        /// Set by Init from LoadItems and null before that. Observe is only started after it is
        /// set.
        /// </summary>
        protected object[] Store { get; private set; }

        protected MetadataObject CacheMetadata(string type)
        {
            return this._metadataCache[type] = ServiceInterface.MetadataProvider.GetObjectMetadata(type);
        }

        protected MetadataObject GetMetadata(string type)
        {
            if (this._metadataCache.TryGetValue(type, out var metadata)) return metadata;
            return CacheMetadata(type);
        }

        protected void OnItemSelected(TListItemVm item)
        {
        }

        protected async void PerformSearch(string term)
        {
            // The term is recorded first, so an earlier search still in flight sees a mismatch on
            // the dispatcher and discards its results.
            this._searchTerm = term;
            if (string.IsNullOrWhiteSpace(term))
            {
                // A blank term clears the results without querying.
                SearchResults = null;
                return;
            }

            var searchResult = await GetSearchResult(term);
            var observableList = new CxObservableList<TListItemVm>();
            if (searchResult != null)
            {
                // Named groups come first in encounter order and "Others" last. For example,
                // groups A, Others, B give A items, then B items, then Others items.
                var groups = searchResult.GroupBy(x => x.SearchGroup).ToArray();
                observableList.AddRange(groups.Where(x => x.Key != "Others").SelectMany(x => x).ToArray(), false);
                observableList.AddRange(groups.FirstOrDefault(x => x.Key == "Others")?.ToArray(), false);
            }

            Dispatcher.Invoke(() =>
            {
                // For example, typing "ab" then "abc": if the "ab" results arrive after
                // _searchTerm became "abc", they are dropped.
                if (term != this._searchTerm) return;
                this.SearchResults = new CxListFilter
                {
                    Data = observableList, Grouping = new PropertyGroupDescription("SearchGroup"),
                    NoItemText = this.GetLocalizedString("StrNoResults")
                };
                // The no-op callback means selecting inside the results never replaces the active
                // Filter.
                this.SearchResults.Init(x => { });
            });
        }

        /// <summary>
        /// Callers get the completion source's task rather than the queued task. It completes with
        /// the resolved object or the exception whenever the queue gets to the work.
        /// </summary>
        protected Task<CruxObject> QueueResolver(AmoReference reference)
        {
            var completer = new TaskCompletionSource<CruxObject>();
            Task task = new Task(() =>
            {
                try
                {
                    // Blocking here keeps the queue thread busy until resolution ends, which keeps
                    // resolutions sequential.
                    CruxObject r = ResolveReference(reference).GetAwaiter().GetResult();
                    completer.SetResult(r);
                }
                catch (Exception e)
                {
                    completer.SetException(e);
                }
            });
            this.ResolverTasks.OnNext(task);
            return completer.Task;
        }

        protected async Task<CruxObject> ResolveReference(AmoReference r)
        {
            return await ServiceInterface.AmoRuntime.ResolveReference(r);
        }

        protected void NavigateToDetail(CruxObject amo)
        {
            ExecuteAction(new Shared.Salesflow.Action.VelririxAction.Builder().SetActionType("view")
                .SetModelType(amo.ModelType).SetObject(amo).Build());
        }

        protected string GetLocalizedString(string key)
        {
            return Application.Current.Resources[key]?.ToString();
        }

        protected bool Cast(object o, out TListItemVm obj)
        {
            if (o is TListItemVm item)
            {
                obj = item;
                return true;
            }

            obj = default(TListItemVm);
            return false;
        }

        /// <summary>
        /// The application-wide UI dispatcher; background work marshals through it before touching
        /// bound state.
        /// </summary>
        protected Dispatcher Dispatcher => Application.Current.Dispatcher;

        protected CxListVm(Shared.IServiceInteractions serviceInteractions,
            IViewModelStack vmStack,
            Shared.Salesflow.SalesflowContext previousContext) : base(serviceInteractions, vmStack, previousContext)
        {
            this.VmStack = vmStack;
            VmMaker = new ViewModelMaker(serviceInteractions, vmStack, PreviousSalesflowContext);
            this._metadataCache = new Dictionary<string, MetadataObject>();
            Division = ServiceInterface.UserInfoProvider.UserInfo.Division;
            Search = new SearchVm() {Placeholder = GetLocalizedString("StrSearch")};
            // Only the last change after 200 ms without typing triggers PerformSearch. It arrives
            // off the UI thread, so PerformSearch publishes through the dispatcher.
            Search.SearchChange.Throttle(TimeSpan.FromMilliseconds(200))
                .SubscribeOn(System.Reactive.Concurrency.TaskPoolScheduler.Default).Subscribe(PerformSearch);
            Logger = ServiceInterface.LogFactory.Create<CxListVm<TListItemVm, TAmo>>(this);
            SalesflowPrompt = new SalesflowPromptVm((action, context) => { ExecuteAction(action, context); });
            Snackbar = new SnackbarVm();
            ResolverTasks = new Subject<Task>();
            // Each task is started and awaited inside OnNext. Rx delivers OnNext calls to one
            // observer one at a time, so a queued task starts only after the previous one
            // finishes.
            ResolverTasks.ObserveOn(System.Reactive.Concurrency.TaskPoolScheduler.Default)
                .Subscribe(x =>
                {
                    x.Start(TaskScheduler.Default);
                    x.Wait();
                });
        }


        public void Prompt(Shared.Salesflow.SalesflowContext actionSalesflowContext,
            IEnumerable<SalesflowAction> actions,
            string modelType, Shared.Salesflow.Context.Mode mode)
        {
            // An empty action list leaves the prompt untouched. Otherwise actions and title are
            // set before the prompt is shown.
            var pop = actions.ToList();
            if (!pop.Any()) return;
            this.SalesflowPrompt.SetActions(pop);
            SalesflowPrompt.Title = SalesflowUtil.GetSalesflowPromptTitle(modelType, mode,
                this.ServiceInterface);
            SalesflowPrompt.ShowOptions = true;
        }

        public void Dismiss()
        {
            SalesflowPrompt.ShowOptions = false;
        }

        public CxListFilter[] Filters
        {
            get { return this._filters; }
            set
            {
                if (Equals(value, this._filters)) return;
                this._filters = value;
                OnPropertyChanged();
            }
        }

        public CxListFilter Filter
        {
            get { return this._filter; }
            set
            {
                // The old filter's flag is cleared before the new one is flagged, so only the
                // current filter is marked selected by this setter.
                if (ReferenceEquals(value, this._filter)) return;
                if (this._filter != null) this._filter.IsSelected = false;
                this._filter = value;
                if (this._filter != null) this._filter.IsSelected = true;
                OnPropertyChanged();
            }
        }

        public CxListFilter SearchResults
        {
            get => this._searchResults;
            set
            {
                if (Equals(value, this._searchResults)) return;
                this._searchResults = value;
                OnPropertyChanged();
            }
        }

        public SalesflowPromptVm SalesflowPrompt
        {
            get { return this._salesflowPrompt; }
            set
            {
                if (Equals(value, this._salesflowPrompt)) return;
                this._salesflowPrompt = value;
                OnPropertyChanged();
            }
        }

        public SnackbarVm Snackbar
        {
            get { return this._snackbar; }
            set
            {
                if (Equals(value, this._snackbar)) return;
                this._snackbar = value;
                OnPropertyChanged();
            }
        }

        public SearchVm Search
        {
            get { return this._search; }
            set
            {
                if (Equals(value, this._search)) return;
                this._search = value;
                OnPropertyChanged();
            }
        }

        public async Task Init()
        {
            Logger = CreateLogger();
            // The outer await yields the task of the async delegate, and the inner await waits for
            // it. Init therefore ends only after loading and filter setup complete, not when the
            // delegate first yields.
            await await Application.Current.Dispatcher.InvokeAsync(
                async delegate
                {
                    Store = await LoadItems();
                    // Subscribing after Store is assigned matters because DataModified handlers
                    // iterate Store.
                    Observe(true);
                    var set = CreateFilters();
                    // Each filter gets a callback that makes it the selected Filter.
                    foreach (var item in set) item.Init(x => { Filter = x; });
                    Filters = set;
                    // This runs after Filters is assigned because an override may read Filters, as
                    // the custom list does with its first entry.
                    Filter = GetDefaultFilter();
                });
        }

        public void Observe(bool observe)
        {
            if (!observe)
            {
                this._dataObserver?.Dispose();
                return;
            }

            // Any previous subscription is disposed first, so repeated Observe(true) calls never
            // deliver each event twice.
            this._dataObserver?.Dispose();
            this._dataObserver = this.ServiceInterface.AppEvents.Subscribe(System.Reactive.Observer.Create<AppEventData>(e =>
            {
                // App events other than these three types are ignored.
                switch (e)
                {
                    case DataModifiedEvent evt:
                        DataModified(evt);
                        break;
                    case FavoriteEvent evt:
                        FavoriteModified(evt);
                        break;
                    case RecordViewedEvent evt:
                        RecordViewed(evt);
                        break;
                }
            }));
        }

        /// <summary>
        /// Default hooks do nothing; subclasses override the events they care about.
        /// </summary>
        public virtual void DataModified(DataModifiedEvent modifiedEvent)
        {
        }

        public virtual void FavoriteModified(FavoriteEvent modifiedEvent)
        {
        }

        public virtual void RecordViewed(RecordViewedEvent viewedEvent)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the app event subscription is released, and only when disposing is true.
            if (disposing) this._dataObserver?.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
