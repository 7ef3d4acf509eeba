/*
 * Builds the opportunity list screen. LoadItems reads the opportunities for the current Division
 * and maps each one to a row. It returns two observable lists: the rows in fetched order and the
 * same rows reversed. CreateFilters and DataModified treat Store entry 0 as the ascending list and
 * entry 1 as the descending one. Each filter shows one of those lists, chosen by its sorting flag,
 * and tests membership by filter index. DataModified keeps both lists current after account or
 * opportunity changes and reruns any active search.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Shared;
using Shared.DbConfig;
using Shared.Models.Concrete;
using Shared.Notification;
using Shared.Salesflow;
using Shared.Salesflow.Context;
using Shared.Utils;
using ViewModel.Lists.ListItems;

namespace ViewModel.Lists
{
    public class CxOpportunityListVm : CxListVm<CxOpportunityListItemVm, CxOpportunity>
    {
        /// <summary>
        /// A new context is built on every read, from the previous context, in Browse mode and
        /// scoped to "Opportunity".
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => new SalesflowContext(PreviousSalesflowContext,
            Shared.Salesflow.Context.Mode.Browse, new List<string>() { "Opportunity" });

        protected override IVelririxLogger CreateLogger() => ServiceInterface.LogFactory.Create(this);

        protected override async Task<object[]> LoadItems()
        {
            // One stopwatch times three phases in turn. Restart runs after each log, so each
            // figure covers only its own phase: metadata, repository fetch, then mapping.
            var watch = Stopwatch.StartNew();
            CacheMetadata("Opportunity");

            Logger.Info($"Loading Metadata Took {watch.ElapsedMilliseconds} ms");
            watch.Restart();
            var amos = await ServiceInterface.AmoRuntime.OpportunityRepo.List(Division);
            Logger.Info($"Loading Partial AMOs Took {watch.ElapsedMilliseconds} ms");
            watch.Restart();

            // Rows are mapped once and the same instances go into both lists, so updating a row
            // updates it in both. The second list is only the array reversed, for example [A, B,
            // C] becomes [C, B, A].
            var items = amos.Select(Map).ToArray();
            var asc = new CxObservableList<CxOpportunityListItemVm>(items);
            var desc = new CxObservableList<CxOpportunityListItemVm>(items.Reverse().ToArray());
            Logger.Info($"Mapping Partial AMOs Took {watch.ElapsedMilliseconds} ms");

            return new object[] { asc, desc };
        }

        /// <summary>
        /// The index i from Select counts positions in the full ListFilters config, not only the
        /// kept filters. If filter 0 lacks the "tab" context, the first kept filter tests
        /// InList(1).
        /// </summary>
        protected override CxListFilter[] CreateFilters() => ServiceInterface.DbConfigProvider
            .GetStandardObjectConfig("Opportunity")
            .ListFilters.Select((definition, i) =>
            {
                if (!definition.ViewContexts.Contains("tab")) return null;
                return new CxListFilter
                {
                    Header = definition.Label,
                    Id = definition.Id,
                    Data = definition.Sorting.Ascending ? Store.ElementAt(0) : Store.ElementAt(1),
                    Grouping = new PropertyGroupDescription("Group"),
                    Filter = CreateFilter(i),
                    NoItemText = GetLocalizedString("RefTxtNoOpportunityFound"),
                };
            }).Where(x => x != null).ToArray();

        /// <summary>
        /// This is the first kept filter, or null when no configured filter has the "tab" context.
        /// </summary>
        protected override CxListFilter GetDefaultFilter() => Filters.FirstOrDefault();

        protected override async Task<IEnumerable<CxOpportunityListItemVm>> GetSearchResult(string term)
        {
            var result = await ServiceInterface.AmoRuntime.OpportunityRepo.Search(Division, term);

            // A null or empty repository result gives null rather than an empty sequence.
            if (result == null || !result.Any()) return null;

            return result.Where(x => x != null).Select(MapSearch);
        }

        public override void DataModified(DataModifiedEvent modifiedEvent)
        {
            // If the event holds any account ids, only this account branch runs. Opportunity
            // entries in the same event are then not handled by the else branch.
            var modifiedAccounts = modifiedEvent.ModifiedItems.Where(x => x.Type == "Account")
                .Select(x => x.Id).ToArray();

            if (modifiedAccounts.Any())
            {
                // Store entries that are not opportunity lists become null here and are skipped by
                // the null-conditional below.
                var opportunities = Store.Select(x => x as CxObservableList<CxOpportunityListItemVm>).ToArray();

                foreach (var opportunity in opportunities)
                {
                    // Rows that depend on a changed account are updated through the Dispatcher, so
                    // Update changes bound properties on the UI thread.
                    var amo = opportunity?.Filter(x => x.IsRelatedTo(modifiedAccounts));
                    if (amo != null && amo.Any())
                        Dispatcher.InvokeAsync(()=>
                        {
                            foreach (var a in amo) a.Update();
                        });
                }

                if (Search?.IsSearching ?? false)
                {
                    PerformSearch(Search.SearchText);
                }
            }
            else if (modifiedEvent.ContainsType("Opportunity"))
            {
                // Each non-deleted modified opportunity is fetched on a worker thread. Results are
                // kept when Division is empty or matches. All list edits then move to the
                // Dispatcher.
                Task.Run(async () =>
                {
                    var additions = new List<CxOpportunity>();
                    var modifications = modifiedEvent.ModifiedItems.Where(x=>x.Modification != DataModifiedEvent.ModificationType.Delete).ToArray();

                    foreach (var item in modifications)
                    {
                        var location = await GetOpportunity(item.Id);

                        if (location != null)
                        {
                            if (string.IsNullOrEmpty(Division) || location.Division == Division)
                                additions.Add(location);
                        }
                    }

                    Dispatcher.InvokeAsync(async () =>
                    {
                        // Every id in the event is removed first, including updated ones.
                        // Re-fetched opportunities are then inserted in sorted order, so an update
                        // becomes remove plus insert and never leaves a duplicate.
                        var deletions = modifiedEvent.ModifiedItems
                            .Select(x => x.Id).Distinct().ToHashSet();

                        foreach (CxObservableList<CxOpportunityListItemVm> list in Store)
                        {
                            list.RemoveAll(x => deletions.Contains(x.Amo.Id), false);
                        }

                        if (additions.Any())
                        {
                            var ascending = new CxOpportunityListComparer();
                            var descending = new CxOpportunityListReverseComparer();

                            var store0 = Store.ElementAt(0) as CxObservableList<CxOpportunityListItemVm>;
                            var store1 = Store.ElementAt(1) as CxObservableList<CxOpportunityListItemVm>;

                            // Unlike LoadItems, Map runs once per list here, so each list gets its
                            // own row instance for a newly inserted opportunity.
                            foreach (var amo in additions)
                            {
                                store0.SortedInsert(Map(amo), ascending, false);
                                store1.SortedInsert(Map(amo), descending, false);
                            }

                        }

                        // Each list gets one Notify after all removals and insertions are done.
                        foreach (CxObservableList<CxOpportunityListItemVm> list in Store)
                        {
                            list.Notify();
                        }

                    });

                    // InvokeAsync is not awaited, so this search rerun can start before the
                    // Dispatcher work above has finished.
                    if (Search?.IsSearching ?? false)
                    {
                        PerformSearch(Search.SearchText);
                    }
                });

            }
        }

        private CxOpportunityListItemVm Map(CxOpportunity amo)
        {
            // Selecting a reference on the row first resolves it, then navigates to the resolved
            // detail.
            return new CxOpportunityListItemVm(amo, GetMetadata, QueueResolver, async r => NavigateToDetail(await ResolveReference(r)));
        }

        private CxOpportunityListItemVm MapSearch(CxOpportunity amo)
        {
            var model = Map(amo);

            // A search result takes the current filter's header when it passes that filter's
            // predicate, and "Others" otherwise.
            model.SearchGroup = Filter.Filter(model) ? Filter.Header : "Others";

            return model;
        }

        private Predicate<object> CreateFilter(int list) => x => FilterIndex(x, list);

        private bool FilterIndex(object x, int list)
        {
            // A row passes only if it is a CxOpportunityListItemVm, is not marked removed, and its
            // opportunity belongs to the list with this index.
            return Cast(x, out CxOpportunityListItemVm y) && !y.IsRemoved && y.Amo.InList(list);
        }

        private async Task<CxOpportunity> GetOpportunity(string id) => await ServiceInterface.AmoRuntime.OpportunityRepo.Get(id);

        public CxOpportunityListVm(IServiceInteractions serviceInteractions, IViewModelStack vmStack, SalesflowContext previousContext) : base(serviceInteractions, vmStack, previousContext)
        {
            // The current user id is read once, at construction.
            CurrentUser = ServiceInterface.AmoRuntime.CurrentUser.Id;
        }

        public string CurrentUser { get; set; }
    }
}
