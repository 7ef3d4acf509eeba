/*
 * Shows the custom objects of one configured object type, loaded from the custom object repository
 * with the user's division, under a single "ALL" filter. The constructor reads the object's list
 * config to pick alphabetical or numeric ordering and its direction. Loading, search and change
 * handling all build items through the same Map factory. DataModified refetches changed records on
 * a worker thread. It then removes stale items, sorted-inserts fresh ones and raises notifications
 * on the UI dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;
using Shared.Utils;
using Shared;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using Shared.Salesflow.Action;
using ViewModel.Lists;
using ViewModel.Lists.ListItems;
using ViewModel.Models;
namespace ViewModel.Lists
{
    public class CxCustomListVm : CxListVm<CxCustomListItemVm, CxCustomObject>
    {
        /// <summary>
        /// A new context is built on every read. It carries the previous context, an unspecified
        /// mode and this list's object type as its only model type.
        /// </summary>
        public override Shared.Salesflow.SalesflowContext CurrentSalesflowContext
        {
            get
            {
                return new Shared.Salesflow.SalesflowContext(this.PreviousSalesflowContext, Shared.Salesflow.Context.Mode.Unspecified, new System.Collections.Generic.List<string>
                {
                    this.ObjectType
                }, default(System.Collections.Generic.Dictionary<string, object>));
            }
        }

        protected override Shared.IVelririxLogger CreateLogger()
        {
            return ServiceInterface.LogFactory.Create<CxCustomListVm>(this);
        }

        protected override async Task<object[]> LoadItems()
        {
            // Metadata for the type is cached before mapping, so the GetMetadata callback handed
            // to each item finds it without another provider call.
            CacheMetadata(this.ObjectType);
            CxObservableList<CxCustomListItemVm> items =
                new CxObservableList<CxCustomListItemVm>(
                    (await ServiceInterface.AmoRuntime.CustomObjectRepo.List(this.ObjectType, this.Division)).Select(this
                        .Map).ToArray());
            // Store holds one slot here. CreateFilters reads it as Store[0], and DataModified
            // casts every entry to CxObservableList.
            return new object[] {items};
        }

        protected override CxListFilter[] CreateFilters()
        {
            return new[]
            {
                new CxListFilter
                {
                    // Grouping by "Group" applies only in alphabetical mode; numeric ordering
                    // shows a flat list.
                    Header = this.GetLocalizedString("StrAll"),
                    Id = "ALL",
                    Data = this.Store[0],
                    Grouping = this.IsAlphabetical ? new PropertyGroupDescription("Group") : null,
                    Filter = this.DefaultFilter,
                    NoItemText = "No Items"
                }
            };
        }

        protected override CxListFilter GetDefaultFilter()
        {
            return this.Filters.FirstOrDefault();
        }

        protected override async Task<IEnumerable<CxCustomListItemVm>> GetSearchResult(string term)
        {
            var searchResult =
                await ServiceInterface.AmoRuntime.CustomObjectRepo.Search(this.ObjectType, this.Division, term);
            // Null stands for no hits; PerformSearch then shows an empty results filter.
            if (searchResult == null || searchResult.Length == 0) return null;
            return searchResult.Where(x => x != null).Select(this.MapSearch);
        }

        public CxCustomListVm(string objectType, Shared.IServiceInteractions serviceInteractions,
            IViewModelStack vmStack, Shared.Salesflow.SalesflowContext previousContext) : base(serviceInteractions,
            vmStack, previousContext)
        {
            ObjectType = objectType;
            ObjectConfig = ServiceInterface.DbConfigProvider.GetCustomObjectConfig(ObjectType);
            // A missing config leaves IsAlphabetical false, which selects the numeric comparer.
            IsAlphabetical = ObjectConfig?.List.Sorting.SectionType == "alphabetical";
            IComparer<CxCustomListItemVm> hop = !IsAlphabetical
                ? (IComparer<CxCustomListItemVm>) new CxCustomNumComparer()
                : new CxCustomAlphaComparer();
            // A missing config or a null IsAscending counts as ascending; only an explicit false
            // wraps the comparer. For example, alphabetical with IsAscending false gives
            // ReverseComparer over CxCustomAlphaComparer.
            Comparer = !(ObjectConfig?.List.Sorting.IsAscending ?? true) ? new ReverseComparer(hop) : hop;
        }

        public IComparer<CxCustomListItemVm> Comparer { get; }
        public bool IsAlphabetical { get; }
        public CustomObjectConfig ObjectConfig { get; }

        public string ObjectType { get; }

        /// <summary>
        /// Each item gets the cached metadata lookup and a resolver that goes through the
        /// sequential ResolverTasks queue. It also gets a callback that resolves a reference and
        /// opens its detail view.
        /// </summary>
        CxCustomListItemVm Map(CxCustomObject amo)
        {
            return new CxCustomListItemVm(amo, this.ObjectConfig, null, this.ServiceInterface,
                this.GetMetadata,
                async x => await QueueResolver(x),
                async r => { NavigateToDetail(await ResolveReference(r)); },
                false);
        }

        private CxCustomListItemVm MapSearch(CxCustomObject amo)
        {
            return Map(amo);
        }

        private bool DefaultFilter(object x)
        {
            // Entries that are not list items, or are marked removed, are hidden from the ALL
            // filter.
            return this.Cast(x, out var item) && !item.IsRemoved;
        }

        public override void DataModified(Shared.DataModifiedEvent modifiedEvent)
        {
            // The async branch runs only when the event includes this object type. The loop
            // further down runs for every event.
            if (modifiedEvent.ContainsType(this.ObjectType))
                Task.Run(async () =>
                {
                    var additions =
                        new List<CxCustomObject>();
                    foreach (var modifiedItem in modifiedEvent.ModifiedItems.Where(x =>
                        x.Type == this.ObjectType && x.Modification != DataModifiedEvent.ModificationType.Delete))
                    {
                        // Repository fetches run off the UI thread. A fetched object from another
                        // division is dropped unless this list has no division set.
                        var r = await ServiceInterface.AmoRuntime.CustomObjectRepo.Get(modifiedItem.Id);
                        if (r != null)
                            if (string.IsNullOrEmpty(Division) || r.Division == Division)
                                additions.Add(r);
                    }

                    this.Dispatcher.InvokeAsync(async () =>
                    {
                        // Every non-Create change to this type is removed, including those
                        // refetched above. An updated record is therefore taken out and reinserted
                        // from its fresh copy, which puts it back at its correct sorted position.
                        IEnumerable<string> deletions = modifiedEvent.ModifiedItems
                            .Where(x => x.Modification != DataModifiedEvent.ModificationType.Create)
                            .Where(x => x.Type == ObjectType).Select(x => x.Id).Distinct().ToHashSet();
                        foreach (var item in this.Store)
                            ((CxObservableList<CxCustomListItemVm>) item).RemoveAll(x => deletions.Contains(x.Amo.Id),
                                false);
                        if (additions.Any())
                        {
                            var list = this.Store[0] as CxObservableList<CxCustomListItemVm>;
                            foreach (var amo in additions)
                                list.SortedInsert(this.Map(amo), Comparer, false);
                        }

                        foreach (var item in this.Store)
                            ((CxObservableList<CxCustomListItemVm>) item).Notify();
                    });

                    // The current search is rerun so results reflect the change. It starts once
                    // the UI work is queued, not once that work has finished.
                    if (Search?.IsSearching ?? false) PerformSearch(Search.SearchText);
                });

            foreach (var item in Store)
            {
                // Items related to any modified id, of any type, are refreshed on the UI thread
                // through Update.
                string[] mods = modifiedEvent.ModifiedItems.Select(x => x.Id).ToArray();
                CxCustomListItemVm[] items = ((CxObservableList<CxCustomListItemVm>) item).Filter(x => x.IsRelatedTo(mods));
                if (items != null && items.Any())
                    Dispatcher.InvokeAsync(() =>
                    {
                        foreach (CxCustomListItemVm child in items)
                            child.Update();
                    });
            }
        }
    }
}
