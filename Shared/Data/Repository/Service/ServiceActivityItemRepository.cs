/*
 * Stores and reads activity items in the ZFROZENACTIVITYITEM table, opening a fresh database
 * context for each call and running the work inside Task.Run. Reads turn rows into
 * VelririxActivityItem objects through ConvertDbToItem, always passing the repository's sources
 * provider, metadata provider and the parent service provider. Writes build or update rows with
 * ConvertItemToDb or UpdateItemToLoadedFrozenActivityItem, and they take the named lock DbLockName
 * on the context before saving. Most reads leave out rows whose ZISTOMBSTONED is 1, and the
 * related-item lookups first collect identifiers from ZACTIVITYITEMRELATIONSHIP.
 * GetSyncPendingItems and MarkPendingSyncsDone work as a pair around the ZNEEDSYNC flag, and most
 * methods log failures at Info level and return an empty array, null or false.
 */
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Models.ActivityItem;
using Shared.Notification;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using NorvoRo;
using static Shared.Data.Repository.Service.Converters.VelririxActivityItemConverter;

namespace Shared.Data.Repository.Service
{
    /// <summary>
    /// Service-side repository for activity items; the logger, providers, context factory and lock
    /// name all come from ActivityItemRepository.
    /// </summary>
    public class ServiceActivityItemRepository : ActivityItemRepository
    {
        /// <summary>
        /// Hands every dependency to the base class unchanged, then logs creation through the
        /// Logger that the base class set up.
        /// </summary>
        public ServiceActivityItemRepository(
            Func<IContentDbContext> dbContextGenerator,
            IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider,
            IVelririxLogFactory logFactory, IClientServiceProvider csp)
             : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Debug("N-Tier ActivityItem (Service-Side) Repo Created");
        }

        /// <summary>
        /// Deletes the row whose ZIDENTIFIER equals the item's identifier and returns true only
        /// when such a row existed. This method has no null-context check and no catch, so any
        /// exception from the context or the lock reaches the awaiting caller.
        /// </summary>
        public override async Task<bool> DeleteItem(VelririxActivityItem item)
        {
            return await Task.Run(async () =>
            {
                // The context is disposed when the block ends, so each call works on its own
                // short-lived context and nothing is shared between calls.
                using (IContentDbContext dbContext = DbContextGenerator())
                {
                    // Awaits the named lock and holds it until the inner block is disposed, so
                    // this delete is serialized with the insert, mark and update methods of this
                    // class that take the same lock.
                    using (await dbContext.Lock(DbLockName))
                    {
                        string identifier = item.GetIdentifier();
                        // The row is loaded with tracking (no AsNoTracking), and Remove needs that
                        // because it only works on an entity the context is tracking.
                        var frozenActivityItem = dbContext.ZFROZENACTIVITYITEM.FirstOrDefault(i => i.ZIDENTIFIER == identifier);
                        if (frozenActivityItem != null)
                        {
                            dbContext.ZFROZENACTIVITYITEM.Remove(frozenActivityItem);
                            dbContext.SaveChanges();
                        }
                        // A missing identifier returns false with no save, so deleting the same
                        // item twice gives true and then false.
                        return frozenActivityItem != null;
                    }
                }
            });
        }

        public override async Task<VelririxActivityItem[]> GetAll()
        {
            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return new VelririxActivityItem[0];
                    }

                    try
                    {
                        // The tombstone filter is applied to the query before ToArray, so it runs
                        // in the database. AsNoTracking is used because the rows are only read and
                        // converted.
                        var allFrozenActivityItems = dbContext.ZFROZENACTIVITYITEM.AsNoTracking().Where(item => item.ZISTOMBSTONED != 1).ToArray();
                        // Each row becomes a full activity item wired to the same providers that
                        // GetEmptyItem assigns to new items.
                        VelririxActivityItem[] frozenItems = allFrozenActivityItems.ToArray().Select(item => ConvertDbToItem(item, SourcesProvider, MetadataProvider, ServiceProvider.GetParent())).ToArray();

                        return frozenItems;
                    }
                    catch (Exception e)
                    {
                        // Any exception during the query or the conversion is logged with its
                        // stack, and the caller gets an empty array, which looks the same as an
                        // empty table.
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return new VelririxActivityItem[0];
                    }
                }
            });
        }

        public override async Task<SyncErrorItem[]> ListSyncErrorItems()
        {
            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return new SyncErrorItem[0];
                    }

                    try
                    {
                        // The tombstone filter runs in the database and the status test runs in
                        // memory after the first ToArray. The status test ignores case, so
                        // "Error", "error" and "ERROR" all match, while a null ZSYNCSTATUS never
                        // matches because Equals returns false for null.
                        var allFrozenActivityItems = dbContext.ZFROZENACTIVITYITEM.AsNoTracking().Where(item => item.ZISTOMBSTONED != 1).ToArray().Where(item => "Error".Equals(item.ZSYNCSTATUS, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                        // Each converted item is wrapped by SyncErrorItem.Init. The result has one
                        // entry per matching row, in the same order.
                        SyncErrorItem[] errorItems = allFrozenActivityItems.ToArray()
                            .Select(item => ConvertDbToItem(item, SourcesProvider, MetadataProvider, ServiceProvider.GetParent()))
                            .Select(x => new SyncErrorItem().Init(x)).ToArray();
                        return errorItems;
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return new SyncErrorItem[0];
                    }
                }
            });
        }

        public override async Task<VelririxActivityItem[]> GetAllByType(string type)
        {
            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return new VelririxActivityItem[0];
                    }

                    try
                    {
                        // ToList loads every row of the table into memory with tracking, and only
                        // then filters. The type test is an exact, case-sensitive string
                        // comparison, so "Call" does not match "call".
                        IEnumerable<ZFROZENACTIVITYITEM> filteredItems = dbContext.ZFROZENACTIVITYITEM.ToList().Where(
                            item => (item.ZTYPE == type) && (item.ZISTOMBSTONED != 1)
                            );
                        // Select is lazy here, and nothing is converted until the next line runs.
                        var transformedActivityItems = filteredItems.Select(frozenActivityItem => ConvertDbToItem(frozenActivityItem, SourcesProvider, MetadataProvider, ServiceProvider.GetParent())); ;

                        // Materializing here makes the conversion happen while the context is
                        // still open inside the using block.
                        var result = transformedActivityItems.ToArray();

                        return result;
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return new VelririxActivityItem[0];
                    }
                }
            });
        }

        public override async Task<VelririxActivityItem> GetByIdentifier(string identifier)
        {
            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return null;
                    }

                    try
                    {
                        // There is no tombstone filter, so a tombstoned row is still returned
                        // here, even though GetAll and the other list methods hide it.
                        ZFROZENACTIVITYITEM frozenActivityItem = dbContext.ZFROZENACTIVITYITEM.
                            AsNoTracking().
                            FirstOrDefault(x => x.ZIDENTIFIER == identifier);

                        // An unknown identifier returns null, and so does an exception, so callers
                        // cannot tell the two cases apart.
                        return frozenActivityItem != null ? ConvertDbToItem(frozenActivityItem, SourcesProvider, MetadataProvider, ServiceProvider.GetParent()) : null;
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return null;
                    }
                }
            });
        }

        /// <summary>
        /// Builds an unsaved item without touching the database. It returns null when
        /// AllocateCustomFieldsActivityItemByType gives null for the activity type; recordTypeId is
        /// not read.
        /// </summary>
        public override VelririxActivityItem GetEmptyItem(String activityType, string recordTypeId = null)
        {
            var item = AllocateCustomFieldsActivityItemByType(activityType);

            if (item != null)
            {
                item.SourceProvider = SourcesProvider;
                item.MetadataProvider = MetadataProvider;
                item.ServiceInteractions = ServiceProvider.GetParent();

                // A new GUID makes each empty item's remote identifier unique, so two calls never
                // produce the same id.
                string busNameIdentifier = Guid.NewGuid().ToString();
                // Uses the id of the SyriVex source when one exists. When GetSourceByType returns
                // null, the null-conditional gives null and the id falls back to 0.
                int idNameIdentifierSyriVex = SourcesProvider.GetSourceByType(SharedConstants.SourceType.SyriVex)?.Id ?? 0;

                item.SetRemoteId(busNameIdentifier, idNameIdentifierSyriVex, "syrivex");
                // New items start at version 0.
                item.SetProperty("version", 0);
            }

            return item;
        }

        public override async Task<JObject[]> GetSyncPendingItems()
        {
            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return new JObject[0];
                    }

                    try
                    {
                        // Loads the whole table and keeps rows whose ZNEEDSYNC is 1, filtering in
                        // memory. Tombstoned rows are not filtered out here.
                        var pendingFrozenActivityItem = dbContext.ZFROZENACTIVITYITEM.ToList().Where(x => x.ZNEEDSYNC == 1).ToArray();
                        // Each pending row goes through a fixed order: convert,
                        // ApplyMultiplatformChanges, ApplyPreCudlWriteChanges, ToJson, then
                        // RemoveEmptyDivision. The salesforce_status change therefore reaches the
                        // JSON but is never written back to the table.
                        var jsonsToSync = pendingFrozenActivityItem.Select(item => ConvertDbToItem(item, SourcesProvider, MetadataProvider, ServiceProvider.GetParent())).Select(ApplyMultiplatformChanges).Select(ApplyPreCudlWriteChanges).Select(x => x.ToJson()).Select(RepoUtils.RemoveEmptyDivision).ToArray();
                        return jsonsToSync;
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return new JObject[0];
                    }

                }
            });
        }

        /// <summary>
        /// Passes the activity through unchanged as one step of the pending-sync pipeline.
        /// </summary>
        private VelririxActivityItem ApplyMultiplatformChanges(VelririxActivityItem activity)
        {
            return activity;
        }

        /// <summary>
        /// For Salesforce items it sets salesforce_status to "Pending" on the in-memory object
        /// only. Other items are returned untouched.
        /// </summary>
        private VelririxActivityItem ApplyPreCudlWriteChanges(VelririxActivityItem activity)
        {
            if (activity.IsSalesforce())
            {
                activity.SetProperty("salesforce_status", "Pending");
            }
            return activity;
        }


        public override async Task<bool> InsertNewItem(VelririxActivityItem item)
        {
            return await Task.Run(async () =>
            {
                using (IContentDbContext dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return false;
                    }

                    try
                    {
                        // The lock is awaited inside the try, so a failure to get the lock is also
                        // logged and reported as false.
                        using (await dbContext.Lock(DbLockName))
                        {
                            // The row is built entirely from the item, and no existing row is
                            // looked up first, so existence is not checked before the insert.
                            ZFROZENACTIVITYITEM frozenItem = ConvertItemToDb(item);

                            dbContext.ZFROZENACTIVITYITEM.Add(frozenItem);

                            // If SaveChanges fails, for example on a constraint violation, the
                            // exception is caught below and the method returns false.
                            dbContext.SaveChanges();

                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return false;
                    }
                }
            });
        }

        public override async Task MarkPendingSyncsDone(string[] ids)
        {
            await Task.Run(async () =>
            {
                using (IContentDbContext dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return;
                    }

                    try
                    {
                        using (await dbContext.Lock(DbLockName))
                        {
                            // Loads every row with tracking, so the ZNEEDSYNC changes made below
                            // are detected by SaveChanges.
                            List<ZFROZENACTIVITYITEM> toBeUpdated = dbContext.ZFROZENACTIVITYITEM.ToList().ToList();
                            foreach (var item in toBeUpdated)
                            {
                                // Only rows whose identifier is in ids are cleared, and ids with
                                // no matching row are ignored. For example, ids ["a","b"] against
                                // rows a and c clears only a.
                                if (ids.Contains(item.ZIDENTIFIER))
                                {
                                    item.ZNEEDSYNC = 0;
                                }
                            }
                            // A single SaveChanges writes all cleared flags together.
                            dbContext.SaveChanges();
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return;
                    }
                }
            });
        }

        public override async Task<bool> UpdateItem(VelririxActivityItem item)
        {
            return await Task.Run(async () =>
            {
                using (IContentDbContext dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return false;
                    }

                    try
                    {
                        using (await dbContext.Lock(DbLockName))
                        {
                            // Loads the whole table with tracking and compares identifiers in
                            // memory, calling item.GetIdentifier once for each row.
                            ZFROZENACTIVITYITEM frozenActivityItem = dbContext.ZFROZENACTIVITYITEM.ToList().FirstOrDefault(i => i.ZIDENTIFIER == item.GetIdentifier());

                            if (frozenActivityItem != null)
                            {
                                // Copies the item's values onto the tracked row, so the following
                                // SaveChanges writes them as an update.
                                UpdateItemToLoadedFrozenActivityItem(frozenActivityItem, item);

                                dbContext.SaveChanges();
                            }

                            // Returns false when no row has the identifier; it never inserts the
                            // item in that case.
                            return frozenActivityItem != null;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return false;
                    }
                }
            });
        }

        public override async Task<VelririxActivityItem[]> GetContactRelatedItems(string contactId)
        {
            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return new VelririxActivityItem[0];
                    }

                    try
                    {
                        // Step one collects the ZIDENTIFIER of every relationship row whose
                        // ZRELATEDIDENTIFIER equals contactId.
                        string[] relatedItemsId = dbContext.ZACTIVITYITEMRELATIONSHIP.AsNoTracking().
                            Where(item => item.ZRELATEDIDENTIFIER == contactId).
                            Select(item => item.ZIDENTIFIER).ToArray();

                        // Step two selects the non-tombstoned items whose identifiers are in that
                        // array, and this filter runs in the database. Duplicate relationship rows
                        // do not duplicate items, because the filter is applied to the item table.
                        var frozenActivityItems = dbContext.ZFROZENACTIVITYITEM.AsNoTracking().
                            Where(item => (item.ZISTOMBSTONED != 1) && relatedItemsId.Contains(item.ZIDENTIFIER)).ToArray();
                        // The order of the result follows the rows returned by the query, not the
                        // order of the relationship identifiers.
                        VelririxActivityItem[] frozenItems = frozenActivityItems.ToArray().Select(frozenActivityItem => ConvertDbToItem(frozenActivityItem, SourcesProvider, MetadataProvider, ServiceProvider.GetParent())).ToArray();

                        return frozenItems;
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return new VelririxActivityItem[0];
                    }
                }
            });
        }

        public override async Task<VelririxActivityItem[]> GetOpportunityRelatedItems(string id)
        {
            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return new VelririxActivityItem[0];
                    }

                    try
                    {
                        // Same two-step lookup as GetContactRelatedItems, but the relationship
                        // query here is tracked.
                        List<string> relatedItemsId = dbContext.ZACTIVITYITEMRELATIONSHIP.
                            Where(item => item.ZRELATEDIDENTIFIER == id).
                            Select(item => item.ZIDENTIFIER).ToList();

                        // Loads the whole item table into memory and filters there, checking each
                        // row with List.Contains.
                        var frozenActivityItems = dbContext.ZFROZENACTIVITYITEM.ToList()
                            .Where(item => (item.ZISTOMBSTONED != 1) && relatedItemsId.Contains(item.ZIDENTIFIER)).ToArray();
                        VelririxActivityItem[] frozenItems = frozenActivityItems.ToArray().Select(frozenActivityItem => ConvertDbToItem(frozenActivityItem, SourcesProvider, MetadataProvider, ServiceProvider.GetParent())).ToArray();

                        return frozenItems;
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return new VelririxActivityItem[0];
                    }
                }
            });
        }

        /// <summary>
        /// Uses the same query and filters as GetOpportunityRelatedItems, so both return the same
        /// items for the same id.
        /// </summary>
        public override async Task<VelririxActivityItem[]> GetRelatedItems(string id)
        {
            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    if (dbContext == null)
                    {
                        Logger.Info("dbContext is null");
                        return new VelririxActivityItem[0];
                    }

                    try
                    {
                        List<string> relatedItemsId = dbContext.ZACTIVITYITEMRELATIONSHIP.
                            Where(item => item.ZRELATEDIDENTIFIER == id).
                            Select(item => item.ZIDENTIFIER).ToList();

                        // The filter runs in memory after ToList loads every row, so the cost
                        // grows with the size of the whole table, not with the number of matches.
                        var frozenActivityItems = dbContext.ZFROZENACTIVITYITEM.ToList()
                            .Where(item => (item.ZISTOMBSTONED != 1) && relatedItemsId.Contains(item.ZIDENTIFIER)).ToArray();
                        VelririxActivityItem[] frozenItems = frozenActivityItems.ToArray().Select(frozenActivityItem => ConvertDbToItem(frozenActivityItem, SourcesProvider, MetadataProvider, ServiceProvider.GetParent())).ToArray();

                        return frozenItems;
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"dbContext : {dbContext} - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                        return new VelririxActivityItem[0];
                    }
                }
            });
        }
    }
}
