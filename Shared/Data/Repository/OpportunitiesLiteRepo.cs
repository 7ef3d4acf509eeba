/*
 * Keeps a local cache of opportunity records in an Entity Framework store and moves them between
 * that cache, its callers and a server sync feed. Each public method opens its own context from
 * the injected generator, does its work and disposes it, so no context is shared between calls. A
 * record is spread over a main ZOPPORTUNITY row plus key/value rows in ZOPPORTUNITYFIELD,
 * reference rows in ZOPPORTUNITYRELATIONSHIP and role rows in ZOPPORTUNITYROLE.
 * SaveFieldsAndRelationships writes that shape, and LoadFields, LoadContactRoles and
 * PreLoadReferences read it back. Create and Update set ZNEEDSYNC to 1, GetSyncPendingItems turns
 * those rows into push JSON, MarkPendingSyncsDone clears the flag, and MergeFromSync applies
 * server objects but leaves flagged rows alone.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Shared.Constants;

using Shared.Models;
using Shared.Models.Model;
using Shared.Models.Abstract;
using Shared.Utils;
using Shared.Metadata;

using NorvoRo;

namespace Shared.Data.Repository
{
    /// <summary>
    /// Repository for the light opportunity model. Every public query and write goes through a
    /// fresh context from _dbContextGenerator. The private helpers take the caller's context, so
    /// their adds and removals are only stored by that caller's SaveChanges.
    /// </summary>
    public class OpportunitiesLiteRepo
    {
        //
        //  Fields that should not be saved directly to the fields table
        //
        private static readonly string[] SKIP_FIELDS = new string[] { "IsWon", "IsClosed", "CloseDate", "Amount", "ExpectedRevenue", "Probability", "TotalOpportunityQuantity",
                                    "NextStep", "Name", SharedConstants.FIELD_FORECAST_CATEGORY_NAME, "LeadSource", "Description", "Type", SharedConstants.FIELD_STAGE_NAME,
                                    "sync_status", "sync_error_message", "sync_error_code", "sync_error_fields" };

        //
        //  Meta fields that need to be explicitly pulled from the feed data
        //
        private static readonly string[] METADATA_FIELDS = new string[] { "contact_roles", "db_company_id", "db_source_id" };

        //
        //  Fields that determine when a synced record is properly stored on the server
        //
        private static readonly string[] SYNC_FIELDS = new string[] { "sync_status", "sync_error_message", "sync_error_code", "sync_error_fields" };

        //
        //  To service lookups
        //
        private readonly IServiceInteractions _serviceInteractions;
        /// <summary>
        /// Called once per operation. Each method wraps the result in a using block and checks it
        /// for null, because a null context means there is no database to work with.
        /// </summary>
        private readonly System.Func<IContentDbContext> _dbContextGenerator;
        /// <summary>
        /// Read only in the constructor, which uses it to fetch the "Opportunity" metadata kept in
        /// _metadata.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider;
        /// <summary>
        /// Supplies the CRM source at construction, the SyriVex source that Create and Replicate
        /// use to build ids, and per-record source lookups in LoadFields.
        /// </summary>
        private readonly ISourcesProvider _sourcesProvider;
        /// <summary>
        /// Every catch block below logs the exception type, message and stack trace through this
        /// logger, tagged with the method name.
        /// </summary>
        private readonly IVelririxLogger _logger;

        //
        //  Models
        //
        private readonly Models.Source _crmSource;

        //
        //  Metadata
        //
        private readonly Metadata.MetadataObject _metadata;

        //
        //  Repo cancellation flag
        //
        protected volatile bool isStop = false;

        /// <summary>
        /// Resolves the logger, the opportunity metadata and the current CRM source once. All three
        /// are then fixed for the life of this instance, so a repo built before a source change
        /// keeps using the old source in GetSyncPendingItems.
        /// </summary>
        public OpportunitiesLiteRepo(
            IServiceInteractions serviceInteractions, 
            System.Func<IContentDbContext> dbContextGenerator, 
            IMetadataProvider metadataProvider, 
            ISourcesProvider sourcesProvider, 
            IVelririxLogFactory logFactory
        ) {
            //
            //  Setup the repo fields
            //
            _serviceInteractions = serviceInteractions;
            _dbContextGenerator = dbContextGenerator;
            _metadataProvider = metadataProvider;
            _sourcesProvider = sourcesProvider;
            _logger = logFactory.Create<OpportunitiesLiteRepo>(this);
            // The Fields map of this metadata decides how LoadFields parses each stored string
            // value.
            _metadata = _metadataProvider.GetObjectMetadata("Opportunity");

            //
            //  Need to call this every time so we handle sources that are changed
            //  while the app is running.
            //
            _crmSource = _sourcesProvider.CurrentCrmSource;
        }

        /// <summary>
        /// Sets the volatile flag that the loops in Search, ListAll, MergeFromSync and Replicate
        /// check on every pass. Nothing in this class clears it again, so once it is set, each
        /// later run of those loops on this instance stops at its first check.
        /// </summary>
        public void StopAllTasks()
        {
            //
            //  Member object must be used to ensure the call
            //  is being made by the same database actor.
            //
            this.isStop = true;
            this._logger.Info("Stop all db tasks", "StopAllTasks");
        }
        
        /// <summary>
        /// Reads the VW_OPPTYSEARCH view with raw SQL on the context's own connection and maps each
        /// row with OpportunitySearchItem.FromDb. Unlike the other readers, any failure, including
        /// a missing context, ends in the catch and returns null instead of an empty list.
        /// </summary>
        public async Task<IEnumerable<OpportunitySearchItem>> Search()
        {
            try {
                //
                //  WARNING: The ValidateCachedData relies on this using generator!!!
                //
                using (var dbContext = this._dbContextGenerator.Invoke())
                {
                    // A null context is turned into NoDbConnectionException, which the catch below
                    // logs and converts into a null result.
                    if (dbContext == null)
                    {
                        _logger.Info("dbContext is null", "Search");
                        throw new NoDbConnectionException();
                    }

                    // Raw SQL needs the underlying DbConnection, so the context is cast to
                    // DbContext. The connection is opened here by hand and closed after the read
                    // loop.
                    var con = (dbContext as DbContext).Database.Connection;
                    con.Open();
                    var cmd = con.CreateCommand();
                    cmd.CommandText = "SELECT * FROM VW_OPPTYSEARCH";
                    // The reader is opened asynchronously, but rows are then pulled with the
                    // synchronous Read in the loop.
                    var reader = await cmd.ExecuteReaderAsync();

                    //
                    //  Create Client Instances
                    //
                    List<OpportunitySearchItem> records = new List<OpportunitySearchItem>();
                    // If StopAllTasks is called part way through, the loop stops early and the
                    // rows read so far are still returned as a shorter array.
                    while (reader.Read())
                    {
                        //
                        //  Bail out if stop task is requested
                        //
                        if (this.isStop) break;

                        //
                        //  Add Instance to the cache
                        //
                        records.Add(OpportunitySearchItem.FromDb(reader));
                    }

                    //
                    //  Cleanup
                    //
                    con.Close();

                    // The result is copied to an array, so callers get a snapshot that does not
                    // depend on the open reader or on the context.
                    return records.ToArray();

                }
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                    e.GetType(),
                    e.Message,
                    e.StackTrace),
                    e, "Search"
                );
                // A null result here means the search failed. An empty array means the view held
                // no rows or the loop was stopped before its first row.
                return null;
            }
    }

        /// <summary>
        /// Returns every opportunity that is not tombstoned, with AccountName filled from the
        /// contact repository's map and IsMine set when the current user owns it. The
        /// related-opportunity methods below use it as their base list, so when there is no current
        /// user id or an error occurs, they also come back empty.
        /// </summary>
        public async Task<IEnumerable<OpportunityLite>> ListAll()
        {
            //
            //  Validate that the repo has the current user's id
            //  Must copy for use in background thread because
            //  the Database actor closes the db after this thread
            //  returns.
            //
            var contactRepo = _serviceInteractions.RepoFactory.GetContactRepository();
            // The user lookup and the contact repository are obtained before Task.Run, and only
            // the plain userId string is carried into the background work.
            var currentUser = await _serviceInteractions.RepoFactory.GetSalesforceUserRepository().GetCurrentUser();
            var userId = currentUser?.GetRecordId();
            // Without an owner id, IsMine cannot be computed, so the method returns an empty list
            // and does not query the store at all.
            if (string.IsNullOrWhiteSpace(userId))
            {
                _logger.Info("userId is null or empty", "ListAll");
                return new List<OpportunityLite>();
            }

            // The database work runs on a thread-pool thread. Any exception inside it is logged
            // and replaced with an empty list, so this method never throws on a store error.
            return await Task.Run(async () => {
                try
                {

                    //
                    //  WARNING: The ValidateCachedData relies on this using generator!!!
                    //  This returns a dictionary of contactId -> companyName
                    //
                    var contacts = await contactRepo.GetContactMap();

                    //
                    //  Auto generate opportunities from the opportunity table
                    //
                    //  WARNING: The ValidateCachedData relies on this using generator!!!
                    //
                    using (var dbContext = this._dbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            _logger.Info("dbContext is null", "ListAll");
                            throw new NoDbConnectionException();
                        }

                        // Rows count as live when ZISTOMBSTONED is null or 0. ToList runs the
                        // query before ConvertDbToItem is applied, so the conversion happens in
                        // memory, not inside the SQL translation.
                        var opptys = dbContext.ZOPPORTUNITY
                            .Where(x => (x.ZISTOMBSTONED == null || x.ZISTOMBSTONED == 0))
                            .ToList()
                            .Select(VelririxOpportunityLiteConverter.ConvertDbToItem)
                            .ToList();

                        //
                        //  Associate the contacts to the opportunities
                        //
                        var ownerIds = dbContext.ZOPPORTUNITYRELATIONSHIP
                            .Where(x => x.ZIDENTIFIER == userId && x.ZKEY == SharedConstants.FIELD_OWNERID)
                            .Select(x => x.ZOPPORTUNITY)
                            .Distinct();
                        
                        //
                        //  Generate org chart map
                        //
                        var chartMap = ownerIds.ToDictionary(
                            x => x,
                            x => 1
                        );
      
                        // Breaking on the stop flag still returns the whole list, but entries
                        // after the break keep no AccountName and the default IsMine value.
                        foreach (var oppty in opptys)
                        {
                            //
                            //  Bail out if we requested to stop
                            //
                            if (this.isStop) break;

                            //
                            //  Skip end if there is no account
                            //
                            var accountId = oppty.CompanyRecordId;
                            string accountName = null;
                            // CompanyRecordId is looked up in the contact map, for example a key
                            // "A1" mapped to "Acme" sets AccountName to "Acme". A missing or empty
                            // id leaves AccountName untouched.
                            if (!string.IsNullOrEmpty(accountId) && contacts.TryGetValue(accountId, out accountName)) {
                                oppty.AccountName = accountName;
                            }
                            // chartMap holds the ids of opportunities whose owner relationship
                            // points at the current user, with a dummy value of 1. Only key
                            // membership matters, so this is a set lookup.
                            oppty.IsMine = chartMap.ContainsKey(oppty.Id);
                        }

                        // This path returns the same list instances that were annotated in the
                        // loop, not fresh copies.
                        return opptys;
                    }
                }
                catch (Exception e) {
                    _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                        e.GetType(),
                        e.Message,
                        e.StackTrace),
                        e, "ListAll"
                    );
                }

                // Reached only when the try block threw, so an error and an empty store look the
                // same to callers.
                return new List<OpportunityLite>(); ;
            });
        }

        /// <summary>
        /// Builds one fully loaded opportunity: the main row, its fields and metadata, contact
        /// roles, resolved references, ownership and account name. It returns null when there is no
        /// user id or no row with this id.
        /// </summary>
        public async Task<OpportunityLite> Get(string id)
        {
            return await Task.Run(async () => {

                //
                //  Validate that the repo has the current user's id
                //  Must copy for use in background thread because
                //  the Database actor closes the db after this thread
                //  returns.
                //
                var currentUser = await _serviceInteractions.RepoFactory.GetSalesforceUserRepository().GetCurrentUser();
                // The user id is needed further down to decide IsMine. Without it the method gives
                // up before touching the store and returns null.
                var userId = currentUser?.GetRecordId();
                if (string.IsNullOrWhiteSpace(userId))
                {
                    _logger.Info("userId is null or empty", "Get");
                    return null;
                }

                OpportunityLite item = null;

                try
                {
                    //
                    //  WARNING: The ValidateCachedData relies on this using generator!!!
                    //
                    using (var dbContext = this._dbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            _logger.Info("dbContext is null", "Get");
                            throw new NoDbConnectionException();
                        }

                        // The lookup matches on ZIDENTIFIER, the string id used as the foreign key
                        // in the field, relationship and role tables.
                        var dbObj = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == id);
                        if (dbObj != null)
                        {
                            item = VelririxOpportunityLiteConverter.ConvertDbToItem(dbObj);
                            // Change tracking is switched off while the loaders fill the item and
                            // switched back on at the end. Values set during loading therefore do
                            // not mark the record as edited.
                            item.TrackChanges(false);

                            //
                            //  Populate fields
                            //
                            LoadFields(dbContext, item);

                            //
                            //  Populate contact roles
                            //
                            LoadContactRoles(dbContext, item);

                            //
                            //  Pre-load all of the reference fields
                            //
                            await PreLoadReferences(dbContext, item);

                            //
                            //  Set IsMine
                            //
                            item.IsMine = dbContext.ZOPPORTUNITYRELATIONSHIP.Any(x => x.ZIDENTIFIER == userId && x.ZKEY == SharedConstants.FIELD_OWNERID && x.ZOPPORTUNITY == id);

                            //
                            //  Try to resolve the account name directly.
                            //
                            var accountId = item.CompanyRecordId;
                            // This key follows the "Type::Identifier" form that PreLoadReferences
                            // uses for the References map. With accountId "A1", for example, it
                            // looks for "Account::A1", so it only matches a relationship whose
                            // ZTYPE is exactly "Account".
                            var accountRefId = "Account::" + accountId;
                            if (!string.IsNullOrEmpty(accountId))
                            {
                                //
                                //  Pull out the resolved fields
                                //
                                var references = item.AppData["References"] as JObject;
                                // References is the JObject that PreLoadReferences stored in
                                // AppData. A reference that could not be resolved has no entry, so
                                // AccountName then stays as ConvertDbToItem left it.
                                if ((references != null) && references.ContainsKey(accountRefId))
                                {
                                    //
                                    //  Use the saved display name
                                    //
                                    var accountData = references[accountRefId];
                                    if (accountData != null)
                                    {
                                        // The null-conditional means a resolved entry without a
                                        // displayName clears AccountName to null instead of
                                        // throwing.
                                        item.AccountName = (accountData["displayName"])?.ToString();
                                    }
                                }
                            }

                            //
                            //  Mark that we've loaded all the data
                            //
                            item.FullyLoaded = true;
                            // FullyLoaded and tracking are only reached when every step above
                            // succeeded. If an earlier step throws, the catch logs it and the
                            // partly built item is still returned with FullyLoaded not set.
                            item.TrackChanges(true);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                        e.GetType(),
                        e.Message,
                        e.StackTrace),
                        e, "Get"
                    );
                }

                // This is null when the row was not found, and may be a partly loaded item after
                // an error inside the try.
                return item;
            });
        }

        /// <summary>
        /// Narrows the ListAll result to opportunities with an account relationship to accountId.
        /// Because it filters ListAll's output, tombstoned records never appear and IsMine and
        /// AccountName are already set.
        /// </summary>
        public async Task<IEnumerable<OpportunityLite>> GetAccountRelatedOpportunities(string accountId)
        {
            return await Task.Run(async () => {

                //
                //  Ensure we have valid data cached
                //
                var all = await ListAll();

                //
                //  Filter out the ones with the matching account relationship
                //
                //  WARNING: The ValidateCachedData relies on this using generator!!!
                //
                using ( var dbContext = this._dbContextGenerator.Invoke())
                {
                    // Returns an empty array directly rather than throwing, so a missing store
                    // looks the same as having no related opportunities.
                    if (dbContext == null)
                    {
                        _logger.Info("dbContext is null", "GetAccountRelatedOpportunities");
                        return new OpportunityLite[0];
                    }

                    // The related ids are fetched as a list, and each cached item is then tested
                    // with List.Contains. This costs the number of items times the number of
                    // related ids, which is fine for small relationship sets.
                    try
                    {
                        //
                        //  Find all of the opportunities that have the matching account
                        //
                        var relatedItems = dbContext.ZOPPORTUNITYRELATIONSHIP
                            .Where(x => x.ZKEY == SharedConstants.FIELD_ACCOUNTID && x.ZIDENTIFIER == accountId)
                            .Select(x => x.ZOPPORTUNITY)
                            .ToList();

                        //
                        //  Start by adding rest to the mix
                        //
                        return all.Where(x => relatedItems.Contains(x.Id)).ToArray();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                            e.GetType(),
                            e.Message,
                            e.StackTrace),
                            e, "GetAccountRelatedOpportunities"
                        );
                        return new OpportunityLite[0];
                    }
                }
            });
        }

        /// <summary>
        /// Same pattern as GetAccountRelatedOpportunities, but matches relationships keyed
        /// "MasterAccount", keeps only items whose IsClosed is not true (so null counts as open)
        /// and sorts the result by CloseDate ascending.
        /// </summary>
        public async Task<IEnumerable<OpportunityLite>> GetMasterAccountRelatedOpportunities(string accountId)
        {
            return await Task.Run(async () => {

                //
                //  Ensure we have valid data cached
                //
                var all = await ListAll();

                //
                //  Filter out the ones with the matching account relationship
                //
                //  WARNING: The ValidateCachedData relies on this using generator!!!
                //
                using (var dbContext = this._dbContextGenerator.Invoke())
                {
                    // A missing context gives an empty array and is only logged at info level.
                    if (dbContext == null)
                    {
                        _logger.Info("dbContext is null", "GetMasterAccountRelatedOpportunities");
                        return new OpportunityLite[0];
                    }

                    try
                    {
                        //
                        //  Find all of the opportunities that have the matching master account
                        //
                        var relatedItems = dbContext.ZOPPORTUNITYRELATIONSHIP
                            .Where(x => x.ZKEY == "MasterAccount" && x.ZIDENTIFIER == accountId)
                            .Select(x => x.ZOPPORTUNITY)
                            .ToList();

                        //
                        //  Start by adding rest to the mix
                        //
                        return all.Where(x => (x.IsClosed != true) && relatedItems.Contains(x.Id))
                                           .OrderBy(x => x.CloseDate)
                                           .ToArray();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                            e.GetType(),
                            e.Message,
                            e.StackTrace),
                            e, "GetMasterAccountRelatedOpportunities"
                        );
                        return new OpportunityLite[0];
                    }
                }
            });
        }

        /// <summary>
        /// Finds opportunities where contactId has a row in the role table. The filter runs on
        /// ZOPPORTUNITYROLE, not on relationship rows, so contacts linked only through a reference
        /// field are not matched.
        /// </summary>
        public async Task<IEnumerable<OpportunityLite>> GetContactRelatedOpportunities(string contactId)
        {
            return await Task.Run(async () => {

                //
                //  Ensure we have valid data cached
                //
                var all = await ListAll();

                //
                //  Filter out the ones with the matching contact relationship
                //
                //  WARNING: The ValidateCachedData relies on this using generator!!!
                //
                using (var dbContext = this._dbContextGenerator.Invoke())
                {
                    // As in the other related lookups, a missing context gives an empty array, not
                    // an exception.
                    if (dbContext == null)
                    {
                        _logger.Info("dbContext is null", "GetContactRelatedOpportunities");
                        return new OpportunityLite[0];
                    }

                    try
                    {
                        //
                        //  Find all of the opportunities that have a matching role with contact
                        //
                        var relatedItems = dbContext.ZOPPORTUNITYROLE
                            .Where(x => x.ZCONTACT == contactId)
                            .Select(x => x.ZOPPORTUNITY)
                            .ToList();

                        //
                        //  Start by adding rest to the mix
                        //
                        return all.Where(x => relatedItems.Contains(x.Id)).ToArray();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                            e.GetType(),
                            e.Message,
                            e.StackTrace),
                            e, "GetContactRelatedOpportunities"
                        );
                        return new OpportunityLite[0];
                    }
                }
            });
        }

        /// <summary>
        /// Applies a batch of server objects to the cache. New ids are inserted, tombstone markers
        /// on known ids set ZISTOMBSTONED, and other known ids are rewritten. Rows with a pending
        /// local edit (ZNEEDSYNC not null and not 0) are skipped so the local change is not
        /// overwritten. All changes are saved together, then one DataModifiedEvent lists every
        /// created, edited or deleted id.
        /// </summary>
        public async Task MergeFromSync(JObject[] serverObjects)
        {
            //
            //  Offload to a background thread.
            //  The background database actor cleans
            //  up the database after each async call.
            //
            await Task.Run(() =>
            {
                // This list collects the change notices for the whole batch. It is only sent after
                // SaveChanges succeeds, so a failed save produces no event.
                var updatedIds = new List<DataModifiedEvent.ModifiedItem>();

                try
                {
                    //
                    //  WARNING: The ValidateCachedData relies on this using generator!!!
                    //
                    using (var dbContext = this._dbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            _logger.Info("Merge failed, dbContext is null", "MergeFromSync");
                            return;
                        }

                        // Objects whose SyncStatus is "Pending" are dropped. The sequence is lazy,
                        // so FromJson runs per object as the loop advances, and a parse error
                        // there aborts the batch in the catch.
                        var updates = serverObjects
                                    .Select(OpportunityLite.FromJson)
                                    .Where(x => x.SyncStatus != "Pending");

                        foreach (var oppty in updates) {
                            // Returning here skips both SaveChanges and the notification. The adds
                            // and removals already tracked in this context are discarded when the
                            // context is disposed, so none of the batch is written.
                            if (this.isStop)
                            {
                                _logger.Info("Merge failed, db access restricted", "MergeFromSync");
                                return;
                            }

                            // One query per incoming object. The row decides between the three
                            // branches below: insert, skip because of a pending local edit, or
                            // update or tombstone.
                            var dbObj = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == oppty.Id);

                            //
                            //  This is a new entry
                            //
                            if (dbObj == null)
                            {
                                //
                                //  Ignore any opportunities that come in as a tombstoned
                                //  feed object if we've never synced it already.
                                //
                                var feedTombstonedId = oppty.ServerMetadata["feed_tombstone"]?.ToString();
                                // An object whose feed_tombstone metadata equals its own id marks
                                // a deletion. For an id the cache has never seen, there is nothing
                                // to delete, so it is ignored and not inserted.
                                if (feedTombstonedId != oppty.Id) {
                                    //
                                    //  Create the record
                                    //
                                    dbObj = dbContext.ZOPPORTUNITY.Add(VelririxOpportunityLiteConverter.CreateDbItem(oppty));
                                    // A row that comes from the server starts with ZNEEDSYNC 0, so
                                    // GetSyncPendingItems will not push it back.
                                    dbObj.ZNEEDSYNC = 0;

                                    //
                                    //  Add the fields and relationships
                                    //
                                    SaveFieldsAndRelationships(dbContext, oppty);

                                    // Each inserted record is announced as a Create, keyed by the
                                    // incoming id.
                                    updatedIds.Add(new DataModifiedEvent.ModifiedItem
                                    {
                                        Id = oppty.Id,
                                        Type = "Opportunity",
                                        Modification = DataModifiedEvent.ModificationType.Create
                                    });
                                }
                            }
                            //
                            //  The update was overruled
                            //
                            else if (dbObj.ZNEEDSYNC != null && dbObj.ZNEEDSYNC != 0)
                            {
                                // Skip updating a record if we have a pending update
                            }
                            //
                            //  This should get updated
                            //
                            else
                            {
                                //
                                //  Is this shaped like a tombstoned feed object?
                                //
                                var feedTombstonedId = oppty.ServerMetadata["feed_tombstone"]?.ToString();
                                // A tombstone for a known record only sets the flag. Its field,
                                // relationship and role rows stay in place, and ListAll and its
                                // callers then stop returning it.
                                if (feedTombstonedId == oppty.Id)
                                {
                                    dbObj.ZISTOMBSTONED = 1;
                                    // The Delete notice carries the value of the META_CRM_ID
                                    // metadata entry in NewId, so listeners get that id along with
                                    // the cached one.
                                    var oldId = oppty.ServerMetadata[SharedConstants.META_CRM_ID]?.ToString();
                                    updatedIds.Add(new DataModifiedEvent.ModifiedItem
                                    {
                                        Id = oppty.Id,
                                        NewId = oldId,
                                        Type = "Opportunity",
                                        Modification = DataModifiedEvent.ModificationType.Delete
                                    });
                                }
                                else
                                {
                                    //
                                    //  Step 1: Remove all of the previous data
                                    //
                                    RemoveFieldsAndRelationships(dbContext, oppty);

                                    //
                                    //  Step 2: Update the record
                                    //
                                    VelririxOpportunityLiteConverter.UpdateDbItem(oppty, dbObj);

                                    //
                                    //  Step 3: Add the fields and relationships
                                    //
                                    dbObj.ZNEEDSYNC = 0;
                                    // The order matters. The old child rows are marked for removal
                                    // first, the main row is updated and given ZNEEDSYNC 0, and
                                    // then the new child rows are added, so the single SaveChanges
                                    // replaces the whole set instead of mixing old and new keys.
                                    SaveFieldsAndRelationships(dbContext, oppty);

                                    // Rewrites are announced as Edit even when the incoming data
                                    // equals what was stored.
                                    updatedIds.Add(new DataModifiedEvent.ModifiedItem
                                    {
                                        Id = oppty.Id,
                                        Type = "Opportunity",
                                        Modification = DataModifiedEvent.ModificationType.Edit
                                    });
                                }
                            }
                        }

                        (dbContext as DbContext)?.SaveChanges();

                        //
                        //  Notify clients
                        //
                        this._serviceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(updatedIds.ToArray()));
                    }
                }
                catch (Exception e)
                {
                    // Any error in the batch, including one from SaveChanges, lands here. Nothing
                    // from the batch is then saved or announced, and the exception is not passed
                    // to the caller.
                    _logger.Error(string.Format("Merge to DB Failked: Caught {0}: {1}. Stack={2}",
                        e.GetType(),
                        e.Message,
                        e.StackTrace),
                        e, "MergeFromSync"
                    );
                }
            });
        }

        /// <summary>
        /// Builds the push payload: every row with ZNEEDSYNC exactly 1 is loaded with its fields
        /// and roles, serialized with ToJson and cleaned up in its metadata object. The rows are
        /// not changed here; MarkPendingSyncsDone clears the flag once the push is done.
        /// </summary>
        public async Task<JObject[]> GetSyncPendingItems()
        {
            return await Task.Run(() => {
                //
                //  WARNING: The ValidateCachedData relies on this using generator!!!
                //
                using (var dbContext = this._dbContextGenerator.Invoke())
                {
                    // A missing context gives an empty array, which callers cannot tell apart from
                    // "nothing pending".
                    if (dbContext == null)
                    {
                        _logger.Info("dbContext is null", "GetSyncPendingItems");
                        return new JObject[0];
                    }

                    // The projection below is made concrete with ToArray inside this try, so
                    // exceptions raised while building any item's JSON are also caught here.
                    try
                    {
                        //
                        //  Query the database for all records that need to be pushed to server
                        //
                        var opptys = dbContext.ZOPPORTUNITY
                                    .Where(x => x.ZNEEDSYNC == 1)
                                    .ToList()
                                    .Select(VelririxOpportunityLiteConverter.ConvertDbToItem)
                                    .ToList();

                        //
                        //  We'll need to resolve the relationships
                        //
                        foreach (var oppty in opptys)
                        {
                            // Tracking is turned off before loading so that filling the item does
                            // not mark it dirty. It is never turned back on because these items
                            // are only serialized and then dropped.
                            oppty.TrackChanges(false);

                            //
                            //  Populate fields
                            //
                            LoadFields(dbContext, oppty);

                            //
                            //  Populate contact roles
                            //
                            LoadContactRoles(dbContext, oppty);
                        }

                        //
                        //  Assemble the update Json object for all of the pending items
                        //
                        return opptys.Select(x => 
                        {
                            //
                            //  Make a copy of the data to work on
                            //
                            var copy = x.ToJson();
                            // The loaders put roles and _meta:: values into ServerMetadata, and
                            // this code expects ToJson to expose them under "metadata". If that
                            // object is missing, the calls below throw, and the catch returns an
                            // empty array for the whole batch.
                            var meta = copy["metadata"] as JObject;
                            
                            //
                            //  Get rid of all of the status information fields
                            //
                            meta.Property("sync_error_code")?.Remove();
                            meta.Property("sync_error_fields")?.Remove();
                            meta.Property("sync_error_message")?.Remove();

                            //
                            //  Get rid of the old sync_status field if there is one
                            //
                            meta.Property("sync_status")?.Remove();

                            //
                            //  Mark that this record should bypass the standard api stuff
                            //

                            meta["salesforce_status"] = "Pending";
                            // The push targets the CRM source captured when this repo was built.
                            // The "Pending" status value marks each record for that push path.
                            meta["push_to_source_ids"] = new JArray(_crmSource.Id);

                            //
                            //  Update the roles
                            //
                            var roles = meta["contact_roles"] as JArray;
                            if (roles != null && roles.HasValues)
                            {
                                // The source type is checked once for all roles of this record,
                                // not once per role.
                                var isSalesforce = _crmSource.IsSalesforce();
                                foreach (var role in roles)
                                {
                                    var roleObj = role as JObject;
                                    if (roleObj != null) {
                                        roleObj.Property("Id")?.Remove();
                                        roleObj.Property("IsDeleted")?.Remove();

                                        // Id and IsDeleted are removed from every role, and
                                        // Division__s only when the CRM source reports
                                        // IsSalesforce.
                                        if (isSalesforce)
                                        {
                                            roleObj.Property("Division__s")?.Remove();
                                        }
                                    }
                                }
                            }
                            else {
                                // A missing or empty roles entry is replaced with an empty JSON
                                // array, so the payload always carries a contact_roles array.
                                meta["contact_roles"] = new JArray();
                            }

                            // contact_ids is removed from every payload, whatever roles it has.
                            meta.Property("contact_ids")?.Remove();
                            
                            //
                            //  Return the final product
                            //
                            return copy;
                        }).ToArray();
                    }
                    catch (Exception e) {
                        // After an error nothing is returned for any record, so one bad row holds
                        // back the whole push until it is fixed.
                        _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                            e.GetType(),
                            e.Message,
                            e.StackTrace),
                            e, "GetSyncPendingItems"
                        );
                        return new JObject[0];
                    }
                }
            });
        }

        /// <summary>
        /// Clears the pending flag for the given ids and sets ZSYNCSTATUS to "Pending", inside the
        /// context's "OpportunityLiteRepo" lock. Ids with no matching row are ignored, and an empty
        /// list still ends in a SaveChanges with nothing to write.
        /// </summary>
        public async Task MarkPendingSyncsDone(IList<string> ids)
        {
            await Task.Run( async () => {
                //
                //  WARNING: The ValidateCachedData relies on this using generator!!!
                //
                using (var dbContext = this._dbContextGenerator.Invoke()) {
                    if (dbContext == null) {
                        _logger.Info("dbContext is null", "MarkPendingSyncsDone");
                        return;
                    }
                    // Errors, including a null ids list reached inside the loop, are logged and
                    // not passed on, so the caller cannot tell whether the flags were cleared.
                    try
                    {
                        //
                        //  Prevent the database actor from being used by any
                        //  other thread until we are done updating the database.
                        //
                        using (await dbContext.Lock("OpportunityLiteRepo"))
                        {
                            //
                            //  Grab the records that are pending an update
                            //
                            var oppties = dbContext.ZOPPORTUNITY.ToList();

                            //
                            //  Reset the sync flags of the records that were processed
                            //
                            foreach (var oppty in oppties)
                            {
                                // The whole table is loaded and filtered in memory with
                                // ids.Contains. With 1,000 rows and 10 ids, that is 1,000 Contains
                                // calls over a list of 10.
                                if (ids.Contains(oppty.ZIDENTIFIER))
                                {
                                    // A flag of 0 takes the row out of GetSyncPendingItems and
                                    // lets MergeFromSync overwrite it again.
                                    oppty.ZNEEDSYNC = 0;
                                    oppty.ZSYNCSTATUS = "Pending";
                                }
                            }
                            
                            ((DbContext)dbContext).SaveChanges();
                            // SaveChanges runs while the lock is still held, and leaving the using
                            // block then releases the lock.
                            return;
                        }

                    }
                    catch (Exception e) {
                        _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                            e.GetType(),
                            e.Message,
                            e.StackTrace),
                            e, "MarkPendingSyncsDone"
                        );
                    }
                }
            });
        }

        /// <summary>
        /// Replaces an existing record with the given JSON and flags it for the next push. Unlike
        /// the readers, its failures are logged and then rethrown, so callers see them.
        /// </summary>
        public async Task Update(Newtonsoft.Json.Linq.JObject json)
        {
            // Because this is an async method, this exception is stored on the returned task and
            // shows up when the caller awaits it.
            if (json == null) {
                throw new System.NullReferenceException("[json] cannot be null");
            }

            // The parse, the store update and the notification all run on a background thread.
            await Task.Run(() =>
            {
                try
                {
                    //
                    //  Parse the info
                    //
                    var oppty = OpportunityLite.FromJson(json);

                    //
                    //  WARNING: The ValidateCachedData relies on this using generator!!!
                    //
                    using (var dbContext = this._dbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            _logger.Info("dbContext is null", "Update");
                            throw new NoDbConnectionException();
                        }

                        // The lookup uses the id parsed from the JSON. An id that is not cached is
                        // treated as an error, not as an insert.
                        var record = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == oppty.Id);
                        // This exception goes through the catch below, is logged and is rethrown
                        // to the awaiting caller, and nothing is saved.
                        if (record == null) {
                            throw new System.InvalidOperationException("Given opportunity doesn't exist in the db");
                        }

                        //    
                        //  Remove all of the previous data
                        //    
                        RemoveFieldsAndRelationships(dbContext, oppty);

                        //    
                        //  Update the record
                        //    
                        VelririxOpportunityLiteConverter.UpdateDbItem(oppty, record);

                        //    
                        //  Flag dirty for sync
                        //    
                        record.ZNEEDSYNC = 1;

                        //  
                        //  Add the fields and relationships
                        //  
                        SaveFieldsAndRelationships(dbContext, oppty);

                        (dbContext as DbContext)?.SaveChanges();
                    }

                    //
                    //  Notify clients
                    //
                    this._serviceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(
                        new DataModifiedEvent.ModifiedItem[]
                        {
                            new DataModifiedEvent.ModifiedItem
                            {
                                // The Edit event is sent only after the context has been saved and
                                // disposed, so listeners that read back through this repo see the
                                // new values.
                                Id = oppty.Id,
                                Type = "Opportunity",
                                Modification = DataModifiedEvent.ModificationType.Edit
                            }
                        }
                    ));
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                        e.GetType(),
                        e.Message,
                        e.StackTrace),
                        e, "Update"
                    );
                    // The rethrow keeps the original stack. Callers must handle store errors and
                    // missing records from Update themselves.
                    throw;
                }
            });
        }

        /// <summary>
        /// Inserts a new locally created record from JSON with fresh ids and creator fields, flags
        /// it for push and returns the completed model. Like Update, failures are logged and
        /// rethrown.
        /// </summary>
        public async Task<OpportunityLite> Create(Newtonsoft.Json.Linq.JObject json)
        {
            if (json == null)
            {
                throw new System.NullReferenceException("[json] cannot be null");
            }

            return await Task.Run(async () =>
            {
                try
                {
                    //
                    //  Parse the info
                    //
                    var oppty = OpportunityLite.FromJson(json);

                    //
                    //  WARNING: The ValidateCachedData relies on this using generator!!!
                    //
                    using (var dbContext = this._dbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            _logger.Info("dbContext is null", "Create");
                            throw new NoDbConnectionException();
                        }

                        //
                        //  Generate new identifiers
                        //
                        var guid = System.Guid.NewGuid().ToString();
                        // New records always take their source id and source type from the SyriVex
                        // source, not from the CRM source used for pushes.
                        var sourceId = this._sourcesProvider.SyriVexSource.Id;

                        oppty.RemoteId = guid;
                        // The cache id is the Base64 of the ASCII text "sourceId:guid". For
                        // example, "a:b" would encode to "YTpi". RemoteId and Data["Id"] keep the
                        // bare guid.
                        oppty.Id = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes($"{ sourceId }:{ guid }"));
                        oppty.SourceType = this._sourcesProvider.SyriVexSource.SourceType;
                        oppty.Source = sourceId;

                        //
                        //  Setup the database fields for the creator
                        //
                        var currentUser = await _serviceInteractions.RepoFactory.GetSalesforceUserRepository().GetCurrentUser();
                        // The current user is not null-checked here. A null user makes these calls
                        // throw, and the catch logs the exception and rethrows it.
                        var userVelririxId = currentUser.GetRecordId();
                        var userSfdcId = currentUser.GetRemoteId();

                        // The created-by and last-modified-by fields store the user's remote id
                        // plus a type/identifier object under the Velririx keys. Because those
                        // keys end with "_velririx", SaveFieldsAndRelationships also writes them
                        // as relationship rows.
                        oppty.Data["Id"] = guid;
                        oppty.Data[SharedConstants.FIELD_CREATED_BY_ID] = userSfdcId;
                        oppty.Data[SharedConstants.FIELD_CREATED_BY_VELRIRIX] = new JObject
                        {
                            ["identifier"] = userVelririxId,
                            ["type"] = SharedConstants.META_USER
                        };
                        oppty.Data[SharedConstants.FIELD_LAST_MODIFIED_BY_ID] = userSfdcId;
                        oppty.Data[SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX] = new JObject
                        {
                            ["identifier"] = userVelririxId,
                            ["type"] = SharedConstants.META_USER
                        };
                        // LastModifiedDate is set to the current UTC time in Unix seconds.
                        oppty.LastModifiedDate = DateUtils.DateTimeToUnixTimeSeconds(DateTime.UtcNow);

                        //
                        //  Create the datbase item
                        //
                        var dbObj = dbContext.ZOPPORTUNITY.Add(VelririxOpportunityLiteConverter.CreateDbItem(oppty));
                        // A flag of 1 puts the new record into the next GetSyncPendingItems batch.
                        dbObj.ZNEEDSYNC = 1;

                        //
                        //  Add the fields and relationships
                        //
                        SaveFieldsAndRelationships(dbContext, oppty);

                        (dbContext as DbContext)?.SaveChanges();
                    }

                    //
                    //  Notify clients
                    //
                    this._serviceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(
                        new DataModifiedEvent.ModifiedItem[]
                        {
                            new DataModifiedEvent.ModifiedItem
                            {
                                Id = oppty.Id,
                                Type = "Opportunity",
                                Modification = DataModifiedEvent.ModificationType.Create
                            }
                        }
                    ));
                    // The returned model holds the generated Id, RemoteId and creator fields, but
                    // not the References data that Get would add.
                    return oppty;
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                        e.GetType(),
                        e.Message,
                        e.StackTrace),
                        e, "Create"
                    );
                    // Rethrowing means a failed insert reaches the caller and no Create event is
                    // sent.
                    throw;
                }
            });
        }

        /// <summary>
        /// Inserts count copies of an existing cached row, each with a new Base64 id, a name of the
        /// form "name i" and copies of its field and relationship rows. It runs on the caller's
        /// thread with no await, and returns quietly when there is no context or no source row.
        /// </summary>
        public async Task Replicate(string id, int count, string name)
        {
                // Errors are logged and not passed on, and a failure in SaveChanges means none of
                // the copies are stored.
                try
                {
                    //
                    //  WARNING: The ValidateCachedData relies on this using generator!!!
                    //
                    using (var dbContext = this._dbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            _logger.Info("dbContext is null", "Replicate");
                            return;
                        }
                        // The source row is loaded as a tracked entity and only used as a
                        // template. It is never changed here.
                        var oppty = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == id);
                        if (oppty == null) {
                            return;
                        }

                        var fields = dbContext.ZOPPORTUNITYFIELD
                                        .Where(x => x.ZOPPORTUNITY == id)
                                        .ToArray();
                        var relationships = dbContext.ZOPPORTUNITYRELATIONSHIP
                                        .Where(x => x.ZOPPORTUNITY == id)
                                        .ToArray();
                        
                        var sourceId = this._sourcesProvider.SyriVexSource.Id;
                        // A JSON round trip of the source entity gives a template that ToObject
                        // can turn into a new, untracked ZOPPORTUNITY for each copy.
                        var json = Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.SerializeObject(oppty));

                        for (int i = 0; i < count; i++)
                        {
                            //
                            //  Bail out if we requested to stop
                            //
                            if (this.isStop) break;

                            //
                            //  Generate new identifiers
                            //
                            var guid = System.Guid.NewGuid().ToString();
                            // Built the same way as in Create, as the Base64 of "sourceId:guid"
                            // with the SyriVex source id.
                            var b64Id = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes($"{ sourceId }:{ guid }"));

                            // Each pass deserializes a fresh object from the template, so the
                            // copies share no instance with the source or with each other.
                            var copy = json.ToObject<NorvoRo.ZOPPORTUNITY>();
                            // With name "Demo" and count 3, the copies are named "Demo 0", "Demo
                            // 1" and "Demo 2".
                            copy.ZNAME = $"{name} {i}";
                            copy.ZIDENTIFIER = b64Id;
                            // A null flag keeps the copies out of GetSyncPendingItems, which looks
                            // for exactly 1, while MergeFromSync still treats them as having no
                            // pending edit.
                            copy.ZNEEDSYNC = null;
                            copy.Z_PK = 0;

                            dbContext.ZOPPORTUNITY.Add(copy);



                            // The field and relationship rows are rebuilt with only the listed
                            // columns, pointing at the new id. Role rows are not copied.
                            dbContext.ZOPPORTUNITYFIELD.AddRange(
                                fields.Select(x => new ZOPPORTUNITYFIELD()
                                {
                                    Z_ENT = x.Z_ENT,
                                    Z_OPT = x.Z_OPT,
                                    ZVALUE = x.ZVALUE,
                                    ZKEY = x.ZKEY,
                                    ZOPPORTUNITY = b64Id
                                }).ToArray()
                            );
                            // When the stop flag breaks the loop, the copies made so far are still
                            // stored by the SaveChanges after it.
                            dbContext.ZOPPORTUNITYRELATIONSHIP.AddRange(
                                relationships.Select(x => new ZOPPORTUNITYRELATIONSHIP()
                                {
                                    Z_ENT = x.Z_ENT,
                                    Z_OPT = x.Z_OPT,
                                    ZKEY = x.ZKEY,
                                    ZOPPORTUNITY = b64Id,
                                    ZIDENTIFIER = x.ZIDENTIFIER,
                                    ZTYPE = x.ZTYPE
                                })
                            );
                        }

                        ((DbContext)dbContext).SaveChanges();
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("Caught {0}: {1}. Stack={2}",
                        e.GetType(),
                        e.Message,
                        e.StackTrace),
                        e, "Replicate"
                    );
                }
        }

        /// <summary>
        /// Turns one stored field string into a typed value. Strings go through DataUtils.DeQuote,
        /// and every other type is parsed as JSON and converted. As a round trip, ToFieldString
        /// saves true as "1", and reading it back as bool parses the integer 1 and converts it to
        /// true.
        /// </summary>
        private T CreateField<T>(string raw)
        {
            // The typeof checks are fixed for each generic instantiation, and the double cast
            // through object is needed to return a string as T.
            if (typeof(T) == typeof(string))
            {
                return (T)(object)DataUtils.DeQuote(raw);
            }
            // CR and LF characters are removed before parsing. A value that is not valid JSON
            // after that, such as unquoted text under a numeric type, throws and aborts the
            // caller's load.
            raw = raw.Replace("\r", string.Empty).Replace("\n", string.Empty);
            return JToken.Parse(raw).ToObject<T>();
        }

        /// <summary>
        /// Rebuilds Data and ServerMetadata from the key/value rows, parsing each value by the type
        /// given in the metadata. Keys in SKIP_FIELDS are not read here, so those values on the
        /// model come only from ConvertDbToItem.
        /// </summary>
        private void LoadFields(IContentDbContext dbContext, OpportunityLite oppty)
        {
            //
            //  Read in all of the fields for this opportunity
            //
            var fields = dbContext.ZOPPORTUNITYFIELD
                                  .Where(x => x.ZOPPORTUNITY == oppty.Id)
                                  .Where(x => !SKIP_FIELDS.Contains(x.ZKEY))
                                  .ToList();

            //
            //  Preload the type information for all of the fields 
            //
            var fieldMetadata = _metadata.Fields;

            //
            //  Rebuild the json object
            //
            var dict = new JObject();
            // Every key whose type was not found in the metadata is added to this list.
            var loadedUnknowns = new List<string>();
            foreach (var field in fields)
            {
                //
                //  Skip nulls
                //
                if (string.IsNullOrEmpty(field.ZVALUE))
                {
                    // A null or empty stored value becomes a JSON null. ToFieldString writes empty
                    // arrays and missing tokens this way.
                    dict[field.ZKEY] = null;
                    continue;
                }

                //
                //  Parse the raw data into the correct type
                //
                FieldInfo fieldInfo;
                // Only keys present in the metadata get typed parsing. Nillable decides between
                // the nullable and plain type.
                if (fieldMetadata.TryGetValue(field.ZKEY, out fieldInfo))
                {
                    switch (fieldInfo.DataType)
                    {
                        // Booleans are stored as 0 or 1 by ToFieldString. Converting the parsed
                        // integer gives false or true.
                        case "boolean":
                            dict[field.ZKEY] = fieldInfo.Nillable ? CreateField<bool?>(field.ZVALUE) : CreateField<bool>(field.ZVALUE);
                            break;

                        case "double":
                        case "currency":
                            dict[field.ZKEY] = fieldInfo.Nillable ? CreateField<double?>(field.ZVALUE) : CreateField<double>(field.ZVALUE);
                            break;

                        case "int":
                            dict[field.ZKEY] = fieldInfo.Nillable ? CreateField<int?>(field.ZVALUE) : CreateField<int>(field.ZVALUE);
                            break;

                        // Both date types are read as long integers, so the model keeps numbers
                        // here, not DateTime values.
                        case "datetime":
                        case "date":
                            dict[field.ZKEY] = fieldInfo.Nillable ? CreateField<long?>(field.ZVALUE) : CreateField<long>(field.ZVALUE);
                            break;

                        case "reference":
                            // A reference key ending in "_velririx" whose text contains "{" holds
                            // a serialized type/identifier object and is parsed back into a
                            // JObject. Any other reference value is treated as a plain string.
                            if (field.ZKEY.EndsWith("_velririx") && field.ZVALUE.Contains("{"))
                            {
                                dict[field.ZKEY] = CreateField<JObject>(field.ZVALUE);
                            }
                            else
                            {
                                dict[field.ZKEY] = CreateField<string>(field.ZVALUE);
                            }
                            break;

                        default:
                            dict[field.ZKEY] = CreateField<string>(field.ZVALUE);
                            break;
                    }
                }
                else
                {
                    //
                    //  Unknown type
                    //
                    dict[field.ZKEY] = field.ZVALUE.StartsWith("\"") ? DataUtils.DeQuote(field.ZVALUE) : JToken.Parse(field.ZVALUE);
                    // The unknown-type branch above tells the two forms apart by the leading
                    // double quote that ToFieldString puts around strings. Anything else is parsed
                    // as raw JSON.
                    loadedUnknowns.Add(field.ZKEY);
                }
            }

            //
            //  Split out all of the meta data parts
            //
            foreach (var kvp in dict)
            {
                // Metadata is stored under an "_meta::" prefix, which is removed on load. For
                // example, "_meta::db_source_id" goes back into ServerMetadata as "db_source_id".
                if (kvp.Key.StartsWith("_meta::"))
                {
                    oppty.ServerMetadata[RemovePrefix(kvp.Key, "_meta::")] = kvp.Value;
                }
                else if (METADATA_FIELDS.Contains(kvp.Key))
                {
                    // Keys in METADATA_FIELDS are routed to ServerMetadata even without the
                    // prefix. RemovePrefix leaves them unchanged because they do not start with
                    // "_meta::".
                    if (kvp.Key == "contact_roles")
                    {
                        // contact_roles is parsed again from its string form. A value that is not
                        // a JSON array text throws here.
                        oppty.ServerMetadata[RemovePrefix(kvp.Key, "_meta::")] = JArray.Parse(kvp.Value.ToString());
                    }
                    else
                    {
                        oppty.ServerMetadata[RemovePrefix(kvp.Key, "_meta::")] = kvp.Value;
                    }
                }
                else
                {
                    // Everything else, including reference objects, goes into the record's Data.
                    oppty.Data[kvp.Key] = kvp.Value;
                }
            }

            //
            //  WARNING: DO NOT use the overloaded properties because we are
            //           going to locked the tracker to prevent this from
            //           triggering a dirty state.
            //
            oppty.RemoteId = (dict["Id"])?.ToString();
            // The source id must name a known source. If GetSourceById returns nothing, reading
            // SourceType throws and the caller's catch handles it.
            oppty.SourceType = _sourcesProvider.GetSourceById(oppty.Source).SourceType;
        }

        /// <summary>
        /// Copies the role rows for this opportunity into OpportunityRoleLite values. AsNoTracking
        /// keeps the read-only rows out of the context's change tracker, and IsPrimary is true only
        /// when ZISPRIMARY is exactly 1. With no rows, Roles is left as it was, not set to an empty
        /// array.
        /// </summary>
        private void LoadContactRoles(IContentDbContext dbContext, OpportunityLite oppty)
        {
            //
            //  Load up all of the roles
            //
            var roles = dbContext.ZOPPORTUNITYROLE
                .AsNoTracking()
                .Where(x => x.ZOPPORTUNITY == oppty.Id)
                .ToArray();

            //
            //  Skip empty
            //
            if (!roles.Any()) return;

            //
            //  Save them to the opportunity
            //
            oppty.Roles = roles.Select(x => new OpportunityRoleLite
            {
                ContactId = x.ZCONTACT,
                Division = x.ZDIVISION,
                Role = x.ZROLE,
                IsPrimary = x.ZISPRIMARY == 1
            }).ToArray();
        }

        /// <summary>
        /// Resolves every relationship target and role contact once through ReferenceObject,
        /// collecting display name, ids and type under "Type::Identifier" keys in
        /// AppData["References"]. It also adds a type/identifier object under "key_velririx" in
        /// Data for any relationship that does not already have one. Get reads the account name
        /// from this map.
        /// </summary>
        private async Task PreLoadReferences(IContentDbContext dbContext, OpportunityLite oppty)
        {
            // Relationship rows are read in full before the loop, because awaiting the reference
            // lookups while a query is still open on the same context would not work.
            var relationships = dbContext.ZOPPORTUNITYRELATIONSHIP
                .Where(x => x.ZOPPORTUNITY == oppty.Id)
                .ToList();

            var resolved = new JObject();
            foreach (var relation in relationships)
            {
                //
                //  Skip base loaded object
                //
                string uid;
                {
                    // The key combines type and target id. A relationship with ZTYPE "Account" and
                    // ZIDENTIFIER "A1" gives "Account::A1". Two rows with the same target are
                    // resolved once.
                    uid = relation.ZTYPE + "::" + relation.ZIDENTIFIER;
                    if (!resolved.ContainsKey(uid))
                    {
                        //
                        //  Make sure to use the database actor to be used
                        //  to call into the IServiceInteractions, which will
                        //  cause the process to be recursive when using 
                        //  OpportunityLite.
                        //
                        var refObj = new ReferenceObject(relation.ZTYPE, relation.ZIDENTIFIER);
                        refObj.SetClientServiceCallbacks(_serviceInteractions.ClientServiceProvider);
                        // A null result leaves no entry for the key, so a later row with the same
                        // target tries to resolve it again.
                        var refVal = await refObj.GetReference(true);
                        // Each resolved entry stores displayName, id, remoteId, salesforceType and
                        // type. Only displayName is read in this class.
                        if (refVal != null)
                        {
                            resolved[uid] = JObject.FromObject(new {
                                displayName = refVal.GetDisplayName(),
                                id = refVal.GetRecordId(),
                                remoteId = refVal.GetRemoteId(),
                                salesforceType = refVal.GetSalesforceType(),
                                type = relation.ZTYPE
                            });
                        }
                    }
                }

                //
                //  Make sure the reference is setup properly
                //
                var fieldValue = oppty.Data[relation.ZKEY + "_velririx"]?.ToObject<JObject>();
                // Only a missing or null object is filled in. An existing reference object is kept
                // as stored, even if it differs from the relationship row.
                if (fieldValue == null)
                {
                    oppty.Data[relation.ZKEY + "_velririx"] = new JObject
                    {
                        ["type"] = relation.ZTYPE,
                        ["identifier"] = relation.ZIDENTIFIER
                    };
                }
            }

            //
            //  Load all roles
            //
            var roles = oppty.Roles;
            if (roles != null)
            {
                foreach (var role in roles)
                {
                    {
                        // Contacts from roles use the same key form with the fixed type "Contact".
                        // A contact already resolved through a relationship row is not looked up
                        // again.
                        var uid = "Contact::" + role.ContactId;
                        if (!resolved.ContainsKey(uid))
                        {
                            //
                            //  Make sure to use the database actor to be used
                            //  to call into the IServiceInteractions, which will
                            //  cause the process to be recursive when using 
                            //  OpportunityLite.
                            //
                            var refObj = new ReferenceObject("Contact", role.ContactId);
                            refObj.SetClientServiceCallbacks(_serviceInteractions.ClientServiceProvider);
                            var refVal = await refObj.GetReference(true);
                            if (refVal != null)
                            {
                                resolved[uid] = JObject.FromObject(new {
                                    displayName = refVal.GetDisplayName(),
                                    id = refVal.GetRecordId(),
                                    remoteId = refVal.GetRemoteId(),
                                    salesforceType = refVal.GetSalesforceType(),
                                    type = "Contact"
                                });
                            }
                        }
                    }
                }
            }
            // The map replaces any earlier References value on the model, and holds only the
            // references that resolved.
            oppty.AppData["References"] = resolved;
        }

        /// <summary>
        /// Marks every field, relationship and role row of this opportunity for deletion in the
        /// given context. Nothing is removed until the caller's SaveChanges, so this must be
        /// followed by SaveFieldsAndRelationships in the same context to rebuild the child rows.
        /// </summary>
        private void RemoveFieldsAndRelationships(IContentDbContext dbContext, OpportunityLite oppty)
        {
            var fields = dbContext.ZOPPORTUNITYFIELD
                    .Where(x => x.ZOPPORTUNITY == oppty.Id)
                    .ToArray();
            // Queries read the store, not pending adds, so rows added earlier in the same unsaved
            // context are not removed.
            dbContext.ZOPPORTUNITYFIELD.RemoveRange(fields);

            var relationships = dbContext.ZOPPORTUNITYRELATIONSHIP
                    .Where(x => x.ZOPPORTUNITY == oppty.Id)
                    .ToArray();
            dbContext.ZOPPORTUNITYRELATIONSHIP.RemoveRange(relationships);

            var roles = dbContext.ZOPPORTUNITYROLE
                    .Where(x => x.ZOPPORTUNITY == oppty.Id)
                    .ToArray();
            dbContext.ZOPPORTUNITYROLE.RemoveRange(roles);
        }

        /// <summary>
        /// Serializes one value for the ZVALUE column in a form that CreateField and the
        /// unknown-type branch of LoadFields can read back.
        /// </summary>
        private string ToFieldString(JToken token)
        {
            // A missing token becomes an empty string, which LoadFields treats as a null value.
            if (token == null) return string.Empty;
            switch (token.Type)
            {
                case JTokenType.String:
                    // Strings are wrapped in double quotes, for example abc becomes "abc".
                    // LoadFields uses the leading quote to spot strings whose type is unknown.
                    return "\"" + token + "\"";
                case JTokenType.Boolean:
                    // Booleans are saved as integers, true as "1" and false as "0", matching the
                    // numeric parse in CreateField.
                    return token.ToObject<int>().ToString();
                case JTokenType.Array:
                    // An empty array is saved as null and a non-empty one as its JSON text, which
                    // CreateField later parses after removing line breaks.
                    return token.HasValues ? token.ToString() : null;
                default:
                    return token.ToString();
            }
        }

        /// <summary>
        /// Writes the model into the child tables of the given context: one field row per Data
        /// entry, a relationship row for each "_velririx" entry holding an object, one "_meta::"
        /// field row per ServerMetadata entry other than the sync status keys, and one role row per
        /// role. It never removes rows, so callers updating a record run
        /// RemoveFieldsAndRelationships first.
        /// </summary>
        private void SaveFieldsAndRelationships(IContentDbContext dbContext, OpportunityLite oppty)
        {
            //
            //  Save the fields
            //
            foreach (var item in oppty.Data)
            {
                var key = item.Key;
                // Every Data entry is stored as a field, including keys in SKIP_FIELDS and the
                // reference objects that also get a relationship row.
                var val = ToFieldString(item.Value);

                //
                //  Save the feild
                //
                dbContext.ZOPPORTUNITYFIELD.Add(new ZOPPORTUNITYFIELD
                {
                    ZOPPORTUNITY = oppty.Id,
                    ZKEY = key,
                    ZVALUE = val
                });

                //
                //  Is this a relationship?
                //
                if (key.EndsWith("_velririx") && oppty.Data.TryGetValue(key, out JToken refToken))
                {
                    // Only a token with child values becomes a relationship. A string or empty
                    // value under a "_velririx" key is stored only as a field. A reference object
                    // without an "identifier" or "type" throws here and aborts the caller's save.
                    var reference = refToken.HasValues ? refToken.ToObject<JObject>() : null;
                    if (reference != null)
                    {
                        //
                        //  Save the relationship
                        //
                        dbContext.ZOPPORTUNITYRELATIONSHIP.Add(new ZOPPORTUNITYRELATIONSHIP
                        {
                            ZOPPORTUNITY = oppty.Id,
                            ZIDENTIFIER = reference["identifier"].ToString(),
                            ZTYPE = reference["type"].ToString(),
                            ZKEY = RemoveSuffix(key, "_velririx")
                        });
                    }
                }
            }

            //
            //  Save the meta data
            //
            foreach (var item in oppty.ServerMetadata)
            {
                //
                //  Skip any synced fields
                //
                if (SYNC_FIELDS.Contains(item.Key)) continue;

                // Sync status keys are skipped above, so status values received from the server
                // are not stored as field rows.
                var key = item.Key;
                var val = ToFieldString(item.Value);

                //
                //  Save the field
                //
                dbContext.ZOPPORTUNITYFIELD.Add(new ZOPPORTUNITYFIELD
                {
                    ZOPPORTUNITY = oppty.Id,
                    ZKEY = "_meta::" + key,
                    ZVALUE = val
                });
            }

            //
            //  Save the roles
            //
            var roles = oppty.Roles;
            // Null and empty role lists both write no role rows.
            if (roles != null && roles.Any())
            {
                foreach (var role in roles)
                {
                    dbContext.ZOPPORTUNITYROLE.Add(new ZOPPORTUNITYROLE
                    {
                        ZOPPORTUNITY = oppty.Id,
                        ZDIVISION = role.Division,
                        ZISPRIMARY = role.IsPrimary ? 1 : 0,
                        ZCONTACT = role.ContactId,
                        ZROLE = role.Role
                    });
                }
            }
        }

        /// <summary>
        /// Used by LoadFields to turn "_meta::" keys back into metadata keys. Text without the
        /// prefix comes back unchanged.
        /// </summary>
        private string RemovePrefix(string text, string prefix)
        {
            if (text.StartsWith(prefix)) {
                return text.Substring(prefix.Length);
            }
            return text;
        }

        /// <summary>
        /// Turns a reference field key into the relationship key, for example "AccountId_velririx"
        /// into "AccountId". Text without the suffix comes back unchanged.
        /// </summary>
        private string RemoveSuffix(string text, string suffix)
        {
            if (text.EndsWith(suffix))
            {
                return text.Substring(0, text.Length - suffix.Length);
            }
            return text;
        }
    }
}
