/*
 * Keeps opportunities in an Entity Framework context, together with their field rows and role
 * rows, and uses the converter classes to turn database rows into Opportunity objects and back.
 * Each operation builds a fresh context from the injected generator and disposes it before it
 * finishes, and many of them run inside Task.Run. Writes hold a named lock from the context while
 * they read and change rows. Reads convert a row, attach the service provider, then call
 * LoadFully, which loads roles, then fields, then synchronizes with the resolver. Create and
 * Update call SaveFully, which replaces every field row and role row stored for that record. The
 * ZNEEDSYNC column marks rows waiting to sync: GetSyncPendingItems reads it, and
 * UpdateRecordsAsSynced and MarkPendingSyncsDone clear it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Shared.Constants;
using Shared.Data.Repository.Service.Converters;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using NorvoRo;

namespace Shared.Data.Repository.Service
{
    /// <summary>
    /// Service-side opportunity store that reads and writes the ZOPPORTUNITY, ZOPPORTUNITYFIELD,
    /// ZOPPORTUNITYROLE and ZOPPORTUNITYRELATIONSHIP sets of the content context.
    /// </summary>
    public class ServiceOpportunitiesRepository : OpportunitiesRepository
    {
        /// <summary>
        /// All dependencies go to the base class unchanged; csp may be left null.
        /// </summary>
        public ServiceOpportunitiesRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null) : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Info("N-Tier Opportunities (Service-Side) Repo Created");
        }

        public override async Task<bool> Create<T>(T amo)
        {
            // A record needs an identifier because every later lookup matches ZIDENTIFIER against
            // it.
            if (string.IsNullOrEmpty(amo.GetRecordId()))
            {
                Logger.Error("GetRecordId is empty, and cannot be!");
                return false;
            }

            // Objects of any other model type are rejected with false rather than an exception.
            var oppty = amo as Opportunity;
            if (oppty == null)
            {
                return false;
            }

            return await Task.Run(async () =>
            {
                var created = false;
                using (var dbContext = DbContextGenerator())
                {
                    var ctx = (DbContext)dbContext;
                    // The lookup and the insert happen under the same lock, so another writer
                    // holding this lock name cannot insert the same identifier between the check
                    // and the add.
                    using (await dbContext.Lock("OpportunitiesRepository"))
                    {
                        var result = dbContext.ZOPPORTUNITY.FirstOrDefault(i => i.ZIDENTIFIER == amo.GetRecordId());
                        // An existing row with the same identifier is left untouched, and the call
                        // returns false; Create never updates.
                        if (result == null)
                        {
                            dbContext.ZOPPORTUNITY.Add(VelririxOpportunityConverter.ConvertItemToDb(oppty));
                            ctx.SaveChanges();
                            Logger.Debug("Oppty::" + amo.GetRecordId() + " added to DB");
                        }
                        created = result == null;
                    }
                }
                // Fields and roles are saved only after the row is committed and the lock and
                // context are released, because SaveFully opens its own context and takes its own
                // locks.
                if (created)
                {
                    await SaveFully(oppty);
                }
                return created;
            });
        }

        public override async Task<bool> Delete<T>(T amo)
        {
            return await Task.Run(async () =>
            {
                // The identifier is checked inside the background task, so an empty one still
                // yields a completed task holding false.
                if (string.IsNullOrEmpty(amo.GetRecordId()))
                {
                    Logger.Error("GetRecordId is empty, and cannot be!");
                    return false;
                }

                using (var dbContext = DbContextGenerator())
                {
                    using (await dbContext.Lock("OpportunitiesRepository"))
                    {
                        var ctx = (DbContext)dbContext;
                        var result = dbContext.ZOPPORTUNITY.FirstOrDefault(i => i.ZIDENTIFIER == amo.GetRecordId());
                        // Only the opportunity row is removed here; this method does not delete
                        // ZOPPORTUNITYFIELD or ZOPPORTUNITYROLE rows.
                        if (result != null)
                        {
                            dbContext.ZOPPORTUNITY.Remove(result);
                            ctx.SaveChanges();
                        }
                        return result != null;
                    }
                }
            });
        }

        public override async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true,
            string sortClause = "", int limit = 100)
        {
            return await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    // When both clauses are blank the whole table is read through LINQ. Otherwise
                    // raw SQL is built by appending the clauses to the query text, and bindVars
                    // are passed in order as its parameters.
                    var rows = string.IsNullOrWhiteSpace(whereClause) && string.IsNullOrWhiteSpace(sortClause)
                        ? dbContext.ZOPPORTUNITY.ToList()
                        : dbContext.ZOPPORTUNITY.SqlQuery("SELECT * FROM ZOPPORTUNITY"
                            + (string.IsNullOrWhiteSpace(whereClause) ? string.Empty : $" WHERE {whereClause}")
                            + (string.IsNullOrWhiteSpace(sortClause) ? string.Empty : $" ORDER BY {sortClause}"),
                            (bindVars ?? new List<string>()).Cast<object>().ToArray()).ToList();
                    // The limit applies after every row has been converted and before hidden
                    // records are filtered out. For example, with limit 100 and findHidden false,
                    // if 10 of the first 100 rows are hidden, the call returns 90 items.
                    var result = rows.Select(VelririxOpportunityConverter.ConvertDbToItem).Take(limit).ToList();
                    foreach (var oppty in result)
                    {
                        oppty.SetClientServicesProviders(ServiceProvider);
                        // Every returned item gets its roles and fields loaded, so the cost grows
                        // with the number of rows taken.
                        await LoadFully(oppty);
                        Resolver.Synchronize(oppty);
                    }

                    return result.Where(x => findHidden || !x.IsHidden()).ToList();
                }
            }) as List<T>;
        }

        public override async Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null, string sortClause = "", int limit = 100)
        {
            // Same query path as GetAll; only the hidden filter differs, and it still runs after
            // the limit.
            return await GetAll<T>(whereClause, bindVars, findHidden: false, sortClause: sortClause, limit: limit);
        }

        public override async Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true)
        {
            return (T)(object)await Task.Run(async () =>
            {
                // An empty identifier gives null, which the outer cast passes through as the
                // default of a reference type.
                if (string.IsNullOrEmpty(recordId))
                {
                    Logger.Error("GetRecordId is empty, and cannot be!");
                    return null;
                }

                using (var dbContext = DbContextGenerator())
                {
                    var velririxDbResult = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == recordId);
                    if (velririxDbResult != null)
                    {
                        var result = VelririxOpportunityConverter.ConvertDbToItem(velririxDbResult);
                        result.SetClientServicesProviders(ServiceProvider);
                        await LoadFully(result);
                        Resolver.Synchronize(result);
                        return result;
                    }

                    return null;
                }
            });
        }

        /// <summary>
        /// Chooses the row with the largest ZLOCALMODIFIEDDATE and returns it fully loaded, or null
        /// when the table is empty.
        /// </summary>
        async Task<IModelObject> GetLatestRecordInDb<T>() where T : IModelObject
        {
            using (var dbContext = DbContextGenerator())
            {
                var velririxDbResult = dbContext.ZOPPORTUNITY.OrderByDescending(x => x.ZLOCALMODIFIEDDATE).FirstOrDefault();
                if (velririxDbResult == null)
                {
                    return null;
                }

                var result = VelririxOpportunityConverter.ConvertDbToItem(velririxDbResult);
                result.SetClientServicesProviders(ServiceProvider);
                await LoadFully(result);
                Resolver.Synchronize(result);
                return result;
            }
        }

        public override async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited)
        {
            // Runs the private overload on the thread pool and casts its result to T.
            return (T)(object)await Task.Run(() => GetLatestRecordInDb<T>());
        }

        public override async Task<IList<T>> GetMultiple<T>(IList<string> recordList)
        {
            // Every opportunity is loaded, hidden ones included because findHidden defaults to
            // true, and then filtered in memory.
            var allOpptyOfPassedType = await GetAll<T>(limit: int.MaxValue);
            // The dictionary is used only as a key set. ToDictionary throws ArgumentException if
            // recordList repeats an identifier, and a null list throws as well.
            var keys = recordList.ToDictionary(x => x, y => 1);
            // Results follow GetAll's order, not the order of recordList, and identifiers with no
            // row are dropped without notice.
            return allOpptyOfPassedType.Where(x => keys.ContainsKey(x.GetRecordId())).ToList();
        }

        public override Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100)
        {
            throw new NotImplementedException();
        }

        public override Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100)
        {
            throw new NotImplementedException();
        }

        public override Task<SearchIndexDetails> GetSearchIndexDetails()
        {
            throw new NotImplementedException();
        }

        public override async Task<bool> MergeToDb<T>(IList<T> amos)
        {
            throw new NotImplementedException();
        }

        public override Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars)
        {
            throw new NotImplementedException();
        }

        public override async Task<bool> Update<T>(T amo)
        {
            try
            {
                // Both the null check and the identifier check throw into the catch below, so the
                // caller only ever sees false, and the reason is logged.
                if (amo == null)
                {
                    throw new NullReferenceException("Amo cannot be null");
                }
                var id = amo.GetRecordId();
                if (string.IsNullOrEmpty(id))
                {
                    throw new Exception("Invalid AMO. No ID");
                }
                if (!(amo is Opportunity oppty))
                {
                    return false;
                }

                return await Task.Run(async () =>
                {
                    using (var dbContext = DbContextGenerator())
                    {
                        using (await dbContext.Lock(DbLockName))
                        {
                            var result = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == id);
                            // A missing row makes Update return false; it does not fall back to
                            // inserting.
                            if (result == null)
                            {
                                return false;
                            }

                            var ctx = (DbContext)dbContext;
                            // The old row is deleted and committed before the freshly converted
                            // row is added, so every column is replaced instead of being merged.
                            dbContext.ZOPPORTUNITY.Remove(result);
                            ctx.SaveChanges();

                            var updatedRecord = VelririxOpportunityConverter.ConvertItemToDb(oppty);
                            dbContext.ZOPPORTUNITY.Add(updatedRecord);
                            ctx.SaveChanges();
                        }
                    }
                    // Fields and roles are rewritten after the record's lock and context are
                    // released; SaveFully takes DbFieldsLockName in its own contexts.
                    await SaveFully(oppty);
                    return true;
                });
            }
            catch (Exception ex)
            {
                Logger.Error($"Caught {ex.GetType()} during Update :: {ex.Message}", ex);
                return false;
            }
        }

        public override async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
        {
            // A null or empty map returns before any context is opened.
            if (recordIdToLocalModifiedDateMap == null || !recordIdToLocalModifiedDateMap.Any())
            {
                Logger.Debug("No items to update");
                return;
            }

            await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    var ctx = (DbContext)dbContext;
                    using (await dbContext.Lock(DbLockName))
                    {
                        // The whole table is loaded and matched in memory against the map's keys.
                        foreach (var account in dbContext.ZOPPORTUNITY.ToList())
                        {
                            if (recordIdToLocalModifiedDateMap.TryGetValue(account.ZIDENTIFIER,
                                    out var localModDate))
                            {
                                // The flag is cleared only when the stored date is not newer than
                                // the date sent. Stored 100 with map value 120 becomes 120 with
                                // ZNEEDSYNC 0, while stored 150 with map value 120 is left as it
                                // is and stays pending.
                                if (account.ZLOCALMODIFIEDDATE <= localModDate)
                                {
                                    account.ZLOCALMODIFIEDDATE = localModDate;
                                    account.ZNEEDSYNC = 0;
                                }
                            }
                        }
                        // All changes in the loop are committed together in one SaveChanges.
                        ctx.SaveChanges();
                    }
                }
            });
        }

        public override Task<OpportunityRole> GetOpportunityRoleByEffectivePrimaryKey(string opportunityId, string contactId, string roleString)
        {
            throw new NotImplementedException();
        }

        public override async Task<IEnumerable<Opportunity>> GetOpportunities(SharedConstants.OpportunitiesShowType opportunitiesShowType)
        {
            // "All" takes the GetAll path with no limit, which includes hidden records and runs
            // Resolver.Synchronize on each one.
            if (SharedConstants.OpportunitiesShowType.AllOpportunities == opportunitiesShowType)
            {
                return await GetAll<Opportunity>(limit: int.MaxValue);
            }
            // Closed maps to ZISCLOSED 1, and any other show type maps to 0.
            var closedValue = SharedConstants.OpportunitiesShowType.ClosedOpportunities == opportunitiesShowType ? 1 : 0;
            return await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    // The table is materialized first, so the ZISCLOSED filter runs in memory.
                    var temp = dbContext.ZOPPORTUNITY.ToList().Where(x => x.ZISCLOSED == closedValue)
                        .Select(VelririxOpportunityConverter.ConvertDbToItem).ToList();
                    foreach (var opp in temp)
                    {
                        await LoadFully(opp);
                    }

                    return temp;
                }
            });

        }

        public override async Task<IEnumerable<Opportunity>> ListAll()
        {
            // The contact repository is resolved through the parent provider's repository factory
            // before the background task starts.
            var contactRepo = ServiceProvider.GetParent().RepoFactory.GetContactRepository();
            return await Task.Run(async () =>
            {
                // The contact map request starts before the opportunity table is read, so the two
                // can overlap; it is awaited only when it is needed.
                var allContactTask = contactRepo.GetContactMap();

                IEnumerable<Opportunity> allOpportunities;
                using (var dbContext = DbContextGenerator())
                {
                    allOpportunities = dbContext.ZOPPORTUNITY.ToList().Select(VelririxOpportunityConverter.ConvertDbToItem).ToList();
                }

                var allContacts = await allContactTask;
                foreach (var opp in allOpportunities)
                {
                    await LoadFully(opp);
                    var accountId = opp.CompanyRecordId;
                    // An opportunity whose CompanyRecordId is empty or missing from the map keeps
                    // the AccountName it already had.
                    if (!string.IsNullOrEmpty(accountId) && allContacts.TryGetValue(accountId, out var accountName))
                    {
                        opp.AccountName = accountName;
                    }
                }

                return allOpportunities;
            });
        }

        public override async Task<bool> MergeToDb(Opportunity opportunity)
        {
            // Wraps the single opportunity in a one-element list and hands it to the list
            // overload.
            return await MergeToDb(new List<Opportunity> { opportunity });
        }

        public override Task<List<Opportunity>> SearchOpportunities(string term, SharedConstants.OpportunitiesShowType opportunitiesShowType)
        {
            throw new NotImplementedException();
        }

        public override Task UpdateOpportunityRole(Opportunity opportunity, List<string> initialPrimaryKeyValues, 
            OpportunityRole opportunityRole)
        {
            throw new NotImplementedException();
        }

        public override async Task<IList<Opportunity>> GetContactRelatedOpportunities(string contactId)
        {
            return await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    // Selects relationship rows whose key is FIELD_ACCOUNTID, whose type is
                    // "Account" and whose identifier equals contactId; each matching row names one
                    // opportunity.
                    var relabtions = dbContext.ZOPPORTUNITYRELATIONSHIP.ToList().Where(zor =>
                        zor.ZKEY == SharedConstants.FIELD_ACCOUNTID && zor.ZTYPE == "Account" &&
                        zor.ZIDENTIFIER == contactId);
                    var relatedItemsId = relabtions.Select(zc => zc.ZOPPORTUNITY).ToList();
                    // Both tables are read in full and joined in memory through the list of
                    // related identifiers.
                    var result = dbContext.ZOPPORTUNITY.ToList()
                        .Where(zc => relatedItemsId.Contains(zc.ZIDENTIFIER))
                        .Select(VelririxOpportunityConverter.ConvertDbToItem).ToList();

                    foreach (var opp in result)
                    {
                        await LoadFully(opp);
                    }

                    return result;
                }
            });
        }

        public override async Task<Newtonsoft.Json.Linq.JObject[]> GetSyncPendingItems()
        {
            return await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    // Rows with ZNEEDSYNC equal to 1 are pending; any other value is treated as
                    // already synced.
                    var allIdsNeedSync = dbContext.ZOPPORTUNITY.ToList().Where(x => x.ZNEEDSYNC == 1)
                        .Select(x => x.ZIDENTIFIER)
                        .ToArray();

                    // GetMultiple already loads each item fully through GetAll, and the loop below
                    // loads them again before JSON conversion.
                    var opportunitiesToSync = await GetMultiple<Opportunity>(allIdsNeedSync);

                    foreach (var opp in opportunitiesToSync)
                    {
                        await LoadFully(opp);
                    }

                    return opportunitiesToSync.Select(x => x.ToJson()).ToArray();
                }
            });
        }

        public override async Task MarkPendingSyncsDone(IList<string> ids)
        {
            await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator())
                {
                    using (await dbContext.Lock(DbLockName))
                    {
                        // Identifiers in ids that have no row are ignored, and rows not listed
                        // keep their flag.
                        foreach (var account in dbContext.ZOPPORTUNITY.ToList())
                        {
                            if (ids.Contains(account.ZIDENTIFIER))
                            {
                                account.ZNEEDSYNC = 0;
                            }
                        }
                        ((DbContext)dbContext).SaveChanges();
                    }
                }
            });
        }

        /// <summary>
        /// Reads the field rows whose ZOPPORTUNITY equals the record's identifier and converts them
        /// into model fields.
        /// </summary>
        async Task<List<IModelField>> GetCachedFields<T>(T contact) where T : AbstractModelObject
        {
            return await Task.Run(async () =>
            {
                var id = contact.GetRecordId();
                using (var dbContext = DbContextGenerator())
                {
                    return dbContext.ZOPPORTUNITYFIELD.ToList().Where(x => id.Equals(x.ZOPPORTUNITY))
                        .Select(VelririxOpportunityFieldConverter.ConvertDbToItem).ToList();
                }
            });
        }

        async Task LoadFields(Opportunity opportunity)
        {
            await Task.Run(() =>
            {
                var id = opportunity.GetRecordId();
                using (var dbContext = DbContextGenerator())
                {
                    // Every field row is converted before the parent-identifier filter runs. If
                    // the same key appears more than once, the last one applied wins.
                    foreach (var field in dbContext.ZOPPORTUNITYFIELD.ToList().Select(VelririxOpportunityFieldConverter.ConvertDbToItem).ToList().Where(x => id.Equals(x.GetParentRecordId())))
                    {
                        opportunity.SetProperty(field.GetKey(), field.GetValue());
                    }
                }
            });
        }

        /// <summary>
        /// Expects an Opportunity, because the cast result is used without a null check. Roles load
        /// before fields, and the resolver runs after both.
        /// </summary>
        async Task LoadFully<T>(T amo) where T : AbstractModelObject
        {
            var opportunity = amo as Opportunity;
            opportunity.SetClientServicesProviders(ServiceProvider);
            await LoadRoles(opportunity);
            await LoadFields(opportunity);
            Resolver.Synchronize(opportunity);
        }

        async Task LoadRoles(Opportunity opportunity)
        {
            // The role list is replaced by what is stored, so roles that were never saved are
            // discarded.
            var roles = await GetCachedRoles(opportunity);
            opportunity.SetOpportunityRoleList(roles);
        }

        async Task<List<OpportunityRole>> GetCachedRoles<T>(T oppty) where T : AbstractModelObject
        {
            return await Task.Run(async () =>
            {
                var id = oppty.GetRecordId();
                using (var dbContext = DbContextGenerator())
                {
                    // Rows are filtered twice, first by their ZOPPORTUNITY column and then by the
                    // converted item's parent identifier.
                    return dbContext.ZOPPORTUNITYROLE.ToList().Where(x => id.Equals(x.ZOPPORTUNITY))
                        .Select(VelririxOpportunityRoleConverter.ConvertDbToItem).Where(x => id.Equals(x.GetParentRecordId())).ToList();
                }
            });
        }

        async Task SaveFields(Opportunity oppty)
        {
            if (oppty == null)
            {
                return;
            }
            await Task.Run(async () =>
            {
                var id = oppty.GetRecordId();
                using (var dbContext = DbContextGenerator())
                {

                    using (await dbContext.Lock(DbFieldsLockName))
                    {
                        // Replace-all strategy: every stored field row for this identifier is
                        // deleted and committed, then the current FieldCollection is inserted, so
                        // an empty collection leaves no field rows.
                        var oldData = dbContext.ZOPPORTUNITYFIELD.Where(x => id.Equals(x.ZOPPORTUNITY)).ToList();
                        var newData = oppty.FieldCollection.Values.Select(VelririxOpportunityFieldConverter.ConvertItemToDb).ToList();
                        var ctx = (DbContext)dbContext;
                        dbContext.ZOPPORTUNITYFIELD.RemoveRange(oldData);
                        ctx.SaveChanges();

                        dbContext.ZOPPORTUNITYFIELD.AddRange(newData);
                        ctx.SaveChanges();
                    }
                }
            });
        }

        /// <summary>
        /// The resolver runs before saving so that the fields and roles written reflect the
        /// synchronized state; fields are saved before roles.
        /// </summary>
        async Task SaveFully(Opportunity opportunity)
        {
            Resolver.Synchronize(opportunity);
            await SaveFields(opportunity);
            await SaveRoles(opportunity);
        }

        async Task SaveRoles(Opportunity oppty)
        {
            if (oppty == null)
            {
                return;
            }
            // The role snapshot is read before the background task starts, so it reflects the
            // opportunity at the moment of the call.
            var rolesToSave = oppty.GetCopyOfChildTable<OpportunityRole>("roles");
            await Task.Run(async () =>
            {
                var id = oppty.GetRecordId();
                using (var dbContext = DbContextGenerator())
                {

                    using (await dbContext.Lock(DbFieldsLockName))
                    {
                        // Same replace-all order as SaveFields, under the same lock name: old role
                        // rows are removed and committed, then the snapshot is inserted.
                        var oldData = dbContext.ZOPPORTUNITYROLE.Where(x => id.Equals(x.ZOPPORTUNITY)).ToList();
                        var newData = rolesToSave.Select(VelririxOpportunityRoleConverter.ConvertItemToDb).ToList();
                        var ctx = (DbContext)dbContext;
                        dbContext.ZOPPORTUNITYROLE.RemoveRange(oldData);
                        ctx.SaveChanges();

                        dbContext.ZOPPORTUNITYROLE.AddRange(newData);
                        ctx.SaveChanges();
                    }
                }
            });
        }
    }
}
