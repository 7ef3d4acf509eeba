/*
 * Builds the contact list screen: contacts, leads and accounts are loaded into a full list and a
 * recently viewed list, and both are shown through six tab filters. LoadItems returns the full
 * list first and the recent list second. The rest of the class reads Store[0] as the full list and
 * Store[1] as the recent list, so that order must hold. Data-change, favorite and record-viewed
 * events change these lists in place: records are fetched from the repository, and the lists are
 * then changed through the dispatcher.
 */
using Shared;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using Shared.Repos;
using Shared.Salesflow;
using Shared.Salesflow.Context;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using ViewModel.Lists.ListItems;
using ICollectionView = System.ComponentModel.ICollectionView;

namespace ViewModel.Lists
{
    /// <summary>
    /// Orders items by their record's SortKey, ignoring case under invariant culture rules. An item
    /// with a null record or an empty key sorts before any keyed item: for x without a key and y
    /// keyed "Bob" the result is -1, and two keyless items compare equal.
    /// </summary>
    public class CxContactListComparer : IComparer<CxContactListItemVm>
    {
        public int Compare(CxContactListItemVm x, CxContactListItemVm y)
        {
            if (string.IsNullOrEmpty(x?.Amo?.SortKey))
            {
                return string.IsNullOrEmpty(y?.Amo?.SortKey) ? 0 : -1;
            }
            if (string.IsNullOrEmpty(y?.Amo?.SortKey))
            {
                return 1;
            }
            return string.Compare(x.Amo.SortKey, y.Amo.SortKey, StringComparison.InvariantCultureIgnoreCase);
        }
    }

    public class CxContactListVm : CxListVm<CxContactListItemVm, CxContact>
    {
        /// <summary>
        /// Record types whose change events DataModified reacts to; changes of any other type are
        /// ignored.
        /// </summary>
        protected HashSet<string> Types { get; } = new HashSet<string> { "Account", "Lead", "Contact" };

        /// <summary>
        /// A new context object is built on every read, in Show mode for the three contact record
        /// types.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => new SalesflowContext(
            PreviousSalesflowContext,
            Mode.Show,
            new List<string> {"Contact", "Lead", "Account"}
            );

        public CxContactListVm(
            IServiceInteractions serviceInteractions,
            IViewModelStack vmStack,
            SalesflowContext previousContext)
            : base(serviceInteractions, vmStack, previousContext)
        {
        }

        protected override Shared.IVelririxLogger CreateLogger() => ServiceInterface.LogFactory.Create<CxContactListVm>(this);

        /// <summary>
        /// Wraps one record in a list item. The item's loader queues the reference for resolving,
        /// and selecting the item resolves the reference first and only then opens the detail view.
        /// </summary>
        private CxContactListItemVm Map(CxContact amo)
            => new CxContactListItemVm(
                data: amo,
                serviceInteractions: this.ServiceInterface,
                metadataProvider: GetMetadata,
                loader: (r) => QueueResolver(r),
                onSelect: async (r) => NavigateToDetail(await ResolveReference(r))
            );

        /// <summary>
        /// Tags a search result with the group it is shown under: the active filter's header when
        /// the result belongs to that filter, otherwise "Others". For example, with the Leads tab
        /// active, a lead that is not removed goes under the Leads header and an account goes under
        /// Others.
        /// </summary>
        private CxContactListItemVm MapSearch(CxContact amo)
        {
            var vm = Map(amo);

            // The Recent predicate only rejects removed items, so applying it here would match
            // nearly every result. Instead, the record Id is looked up in the recent list.
            if (Filter.Id == "Recent")
            {
                vm.SearchGroup =
                    (Store[1] as CxObservableList<CxContactListItemVm>)?.Contains(x => x.Amo.Id == amo.Id) == true
                        ? Filter.Header
                        : "Others";
            }
            else
            {
                vm.SearchGroup = Filter.Filter(vm)
                    ? Filter.Header
                    : "Others";
            }

            return vm;
        }

        protected override async Task<object[]> LoadItems()
        {
            var watch = Stopwatch.StartNew();

            CacheMetadata("Contact");
            CacheMetadata("Account");
            CacheMetadata("Lead");

            Logger.Info($"Loading Metadata Took {watch.ElapsedMilliseconds} ms");

            watch.Restart();

            // The full list is limited to the current Division, while the recent list is fetched
            // with no division argument.
            var itemsAmo = await ServiceInterface.AmoRuntime.ContactRepo.List(Division);

            var recentAmo = await ServiceInterface.AmoRuntime.ContactRepo.ListRecent();

            Logger.Info($"Loading Partial AMOs Took {watch.ElapsedMilliseconds} ms");

            watch.Restart();

            // Both lists are mapped eagerly with ToArray, so every list item exists before the
            // screen receives the lists.
            var items = new CxObservableList<CxContactListItemVm>(itemsAmo.Select(Map).ToArray());
            var recent = new CxObservableList<CxContactListItemVm>(recentAmo.Select(Map).ToArray());

            Logger.Info($"Mapping Partial AMOs Took {watch.ElapsedMilliseconds} ms");

            return new object[]
            {
                items,
                recent
            };
        }

        /// <summary>
        /// The first five filters share the full list and group it by each item's Group property,
        /// differing only in their predicate. The Recent filter uses the recent list without
        /// grouping, so that list's own order is kept. Every predicate drops removed items.
        /// GetDefaultFilter depends on All being first and Recent being last.
        /// </summary>
        protected override CxListFilter[] CreateFilters()
            => new[]
            {
                new CxListFilter
                {
                    Header = GetLocalizedString("StrAll"),
                    Id = "ALL",
                    Data = Store[0],
                    Grouping = new PropertyGroupDescription("Group"),
                    Filter = x => Cast(x, out CxContactListItemVm i) && !i.IsRemoved,
                    NoItemText = GetLocalizedString("RefTxtNoContactFound")
                },
                new CxListFilter
                {
                    Header = GetLocalizedString("StrAccounts"),
                    Id = "Accounts",
                    Data = Store[0],
                    Grouping = new PropertyGroupDescription("Group"),
                    Filter = x => Cast(x, out CxContactListItemVm i) && !i.IsRemoved && i.IsCompany,
                    NoItemText = GetLocalizedString("RefTxtNoAccountFound")
                },
                new CxListFilter
                {
                    Header = GetLocalizedString("StrContacts"),
                    Id = "Contacts",
                    Data = Store[0],
                    Grouping = new PropertyGroupDescription("Group"),
                    Filter = x => Cast(x, out CxContactListItemVm i) && !i.IsRemoved && i.IsPerson,
                    NoItemText = GetLocalizedString("RefTxtNoContactFound")
                },
                new CxListFilter
                {
                    Header = GetLocalizedString("StrLeads"),
                    Id = "Leads",
                    Data = Store[0],
                    Grouping = new PropertyGroupDescription("Group"),
                    Filter = x => Cast(x, out CxContactListItemVm i) && !i.IsRemoved && i.IsLead,
                    NoItemText = GetLocalizedString("RefTxtNoLeadFound")
                },
                new CxListFilter
                {
                    Header = GetLocalizedString("StrFavorites"),
                    Id = "Favs",
                    Data = Store[0],
                    Grouping = new PropertyGroupDescription("Group"),
                    Filter = x => Cast(x, out CxContactListItemVm i) && !i.IsRemoved && i.IsFavorite,
                    NoItemText = GetLocalizedString("StrNoFavContactFound")
                },
                new CxListFilter
                {
                    Header = GetLocalizedString("StrRecent"),
                    Id = "Recent",
                    Data = Store[1],
                    Filter = x => Cast(x, out CxContactListItemVm i) && !i.IsRemoved,
                    NoItemText = GetLocalizedString("StrNoRecentContactFound")
                }
            };

        /// <summary>
        /// Opens on Recent when the recent list has any item, otherwise on All; Store[1] must
        /// already hold the recent list when this runs.
        /// </summary>
        protected override CxListFilter GetDefaultFilter()
            => (Store[1] as CxObservableList<CxContactListItemVm>).Count > 0
            ? Filters.Last()
            : Filters.First();



        /// <summary>
        /// Returns null, not an empty sequence, when the repository finds nothing. The Select is
        /// lazy, so MapSearch and its grouping run when the caller enumerates the result, using
        /// whichever filter is active at that moment.
        /// </summary>
        protected override async Task<IEnumerable<CxContactListItemVm>> GetSearchResult(string term)
        {
            var result = await ServiceInterface.AmoRuntime.ContactRepo.Search(Division, term);

            if (result == null || result.Length == 0)
            {
                return null;
            }

            return result.Where(x => x != null).Select(MapSearch);
        }

        public override void DataModified(DataModifiedEvent modifiedEvent)
        {
            var data = Store[0] as CxObservableList<CxContactListItemVm>;

            if (data == null)
            {
                return;
            }

            // Only Account, Lead and Contact changes are kept; if none remain, the event is
            // ignored entirely.
            var modifiedItems = modifiedEvent.ModifiedItems.Where(x => Types.Contains(x.Type)).ToArray();

            if (modifiedItems.Any())
            {
                var s = Search;

                // A running search is re-run so its results reflect the change; this happens
                // before the full list is patched.
                if (s?.IsSearching ?? false)
                {
                    PerformSearch(s.SearchText);
                }

                // Records are fetched on a worker thread, and only the list changes below go
                // through the dispatcher.
                Task.Run(
                    async () =>
                    {
                        var additions = new List<CxContact>();

                        // First retrieve all created and updated AMO.
                        foreach (var item in modifiedItems.Where(x => x.Modification != DataModifiedEvent.ModificationType.Deleted))
                        {
                            var amo = await ServiceInterface.AmoRuntime.ContactRepo.Get(item.Id);

                            // Records merged into another parent are skipped. Records from another
                            // division are also skipped, unless no division is set here or the
                            // record has none.
                            if (amo != null && string.IsNullOrEmpty(amo.MergedParent))
                            {
                                if (string.IsNullOrEmpty(Division)
                                    || amo.Division == Division
                                    || string.IsNullOrEmpty(amo.Division))
                                {
                                    additions.Add(amo);
                                }
                            }
                        }

                        Dispatcher.InvokeAsync(
                            async () =>
                            {
                                // Updated and deleted Ids are both removed, and updated records
                                // come back through the additions. For example, Updated A, Deleted
                                // B and Created C remove A and B, then insert the fetched A and C.
                                var deletions = modifiedItems.Where(x => x.Modification != DataModifiedEvent.ModificationType.Created)
                                    .Select(x => x.Id)
                                    .Distinct()
                                    .ToHashSet();

                                // RemoveAll and SortedInsert run without notify, so bound views
                                // see a single Reset from data.Notify() once all changes are made.
                                data.RemoveAll(x => deletions.Contains(x.Amo.Id));

                                var listComparer = new CxContactListComparer();

                                // Then add the newly created AMO.
                                foreach (var amo in additions)
                                {
                                    var addedSubject = Map(amo);
                                    // SortedInsert finds its position by binary search, so the
                                    // list must already be in CxContactListComparer order for the
                                    // item to land correctly.
                                    data.SortedInsert(addedSubject, listComparer);
                                }

                                // Items that refer to any changed record, including deleted ones,
                                // are asked to refresh.
                                var relatedIds = modifiedItems.Select(x => x.Id).Distinct().ToArray();

                                var toUpdate = data.Filter(x => x.IsRelatedTo(relatedIds));

                                if (toUpdate != null && toUpdate.Any())
                                {
                                    foreach (var item in toUpdate)
                                    {
                                        item.Update();
                                    }
                                }

                                data.Notify();

                                // The recent list is rebuilt from the repository rather than
                                // patched, and only after the full list is done.
                                await ReloadRecentAsync();
                            });
                    });
            }
        }

        public override void FavoriteModified(FavoriteEvent modifiedEvent)
        {
            var data = Store[0] as CxObservableList<CxContactListItemVm>;

            if (data == null)
            {
                return;
            }

            // The matching items are taken from the full list before dispatching; the recent list
            // is not touched here.
            var favItems = data.Filter(x => modifiedEvent.Ids.Contains(x.Id));

            if (favItems == null)
            {
                return;
            }

            Dispatcher.InvokeAsync(
                async () =>
                {
                    foreach (var item in favItems)
                    {
                        // A merged item's favorite flag is read back from the repository instead
                        // of being taken from the event.
                        if (item.IsMerged)
                        {
                            var amo = await ServiceInterface.AmoRuntime.ContactRepo.Get(item.Id);
                            item.IsFavorite = amo.IsFavorite;
                        }
                        else
                        {
                            item.IsFavorite = modifiedEvent.Favorite;
                        }
                    }

                    // Notify list view that one of its items have changed.
                    data.Notify();
                });
        }

        public override void RecordViewed(RecordViewedEvent viewedEvent)
        {
            if (viewedEvent.Type != "Account" && viewedEvent.Type != "Contact" && viewedEvent.Type != "Lead")
            {
                return;
            }

            Task.Run(
                async () =>
                {
                    var contact = await ServiceInterface.AmoRuntime.ContactRepo.Get(viewedEvent.Id);

                    if (contact == null)
                    {
                        return;
                    }

                    // Unlike the other handlers, this call blocks the worker thread until the
                    // dispatcher has applied the change.
                    Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            var vm = Map(contact);


                            // The first existing entry for the record is removed and the record is
                            // put at the front, which keeps the list newest first; each of the two
                            // steps raises its own Reset.
                            if (Store[1] is CxObservableList<CxContactListItemVm> recentContacts)
                            {
                                // Remove the record if in recent list (prevent duplicate)
                                recentContacts.Remove(x => x.Amo.Id == contact.Id);

                                recentContacts.Insert(0, vm);
                            }
                        });
                });
        }

        /// <summary>
        /// Replaces the recent list's contents in one step with a single Reset; if the repository
        /// returns null, the list ends up empty.
        /// </summary>
        private async Task ReloadRecentAsync()
        {
            if (Store[1] is CxObservableList<CxContactListItemVm> recentContacts)
            {
                var contacts = await ServiceInterface.AmoRuntime.ContactRepo.ListRecent();

                recentContacts.Clear(contacts?.Select(Map).ToArray());
            }
        }
    }
}
