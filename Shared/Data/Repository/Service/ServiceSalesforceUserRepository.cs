/*
 * Stores and reads Salesforce users in the ZSALESFORCEUSER table. Every operation opens its own
 * Entity Framework context from DbContextGenerator and uses the Velririx converters to turn rows
 * into SalesforceUser objects and back. Each user also has key/value rows in ZSALESFORCEUSERFIELD.
 * Create, MergeToDb, Update and Delete first change the main row under the DbLockName lock, then
 * rewrite the field rows through SaveChildTablesFully under the separate DbFieldsLockName lock.
 * Readers convert rows, attach the service provider, fill properties from the field, email and
 * phone tables via LoadChildTablesFully, and most then call Resolver.Synchronize. Several methods
 * catch, log and return false, null or an empty list; others let exceptions reach the caller.
 */
using Shared.Data.Repository.Service.Converters;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using NorvoRo;

namespace Shared.Data.Repository.Service
{
    /// <summary>
    /// Service-side implementation of SalesforceUserRepository. The generic methods cast their
    /// argument or result to SalesforceUser, so they only do useful work when T is SalesforceUser.
    /// </summary>
    public class ServiceSalesforceUserRepository : SalesforceUserRepository
    {
        /// <summary>
        /// Passes everything to the base class. The client service provider is optional and stays
        /// null when not supplied.
        /// </summary>
        public
            ServiceSalesforceUserRepository(Func<IContentDbContext> dbContextGenerator,
                IMetadataProvider metadataProvider,
                ISourcesProvider sourcesProvider,
                IVelririxLogFactory logFactory,
                IClientServiceProvider csp = null)
            : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Debug("N-Tier Salesforce User (Service-Side) Repo Created");
        }

        /// <summary>
        /// Inserts a new user row and then its field rows. It returns false, without writing
        /// anything, when the object is not a SalesforceUser, has a blank record id, or a row with
        /// the same ZIDENTIFIER already exists. An existing row is never overwritten here;
        /// MergeToDb does that.
        /// </summary>
        public override async Task<bool> Create<T>(T amo)
        {
            var logString = $"Create<{amo.GetType()}>(): ";

            if (!(amo is SalesforceUser sfu))
            {
                var logMessage = $"{logString}Can't cast {amo.GetType()} to SalesforceUser";
                Logger.Error(logMessage, new InvalidCastException(logMessage));
                return false;
            }

            var id = sfu.GetRecordId();
            logString = $"Create<{amo.GetType()}>({id}): ";

            if (string.IsNullOrWhiteSpace(id))
            {
                var logMessage = logString + "record id is invalid";
                Logger.Error(logMessage, new ArgumentException(logMessage));
                return false;
            }

            // The conversion happens before entering Task.Run and the lock, so the locked section
            // only does the lookup and the insert.
            var itemToAdd = VelririxSalesforceUserConverter.ConvertItemToDb(sfu);

            return await Task.Run(async () =>
            {
                bool ok;
                // put in item
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    var ctx = (DbContext)dbContext;

                    // The existence check and the Add run under the same lock. Two concurrent
                    // Create calls for one id therefore cannot both see "missing" and both insert.
                    using (await dbContext.Lock(DbLockName))
                    {
                        var item = dbContext.ZSALESFORCEUSER?.FirstOrDefault(i => id.Equals(i.ZIDENTIFIER));
                        if (item == null)
                        {
                            dbContext.ZSALESFORCEUSER.Add(itemToAdd);
                            ctx.SaveChanges();
                        }
                        // ok is true only when the lookup found nothing and the insert was saved.
                        // For example, a second Create for the same id gets false, and its field
                        // rows are left untouched.
                        ok = item == null;
                    }
                }

                // add stuff in child tables
                if (ok)
                {
                    // Field rows are written after the row lock has been released.
                    // SaveChildTablesFully takes its own DbFieldsLockName lock.
                    await SaveChildTablesFully(sfu);
                }
                return ok;
            });
        }

        /// <summary>
        /// Removes the user row, then clears the object's fields and saves them, which deletes all
        /// of that user's ZSALESFORCEUSERFIELD rows. It returns false when the cast fails, the id
        /// is blank, or no row with that id exists. In that last case the field rows are not
        /// touched.
        /// </summary>
        public override async Task<bool> Delete<T>(T amo)
        {
            var logString = $"Delete<{amo.GetType()}>(): ";

            if (!(amo is SalesforceUser sfu))
            {
                var logMessage = $"{logString}Can't cast {amo.GetType()} to SalesforceUser";
                Logger.Error(logMessage, new InvalidCastException(logMessage));
                return false;
            }

            var id = sfu.GetRecordId();
            logString = $"Delete<{amo.GetType()}>({id}): ";

            if (string.IsNullOrWhiteSpace(id))
            {
                var logMessage = logString + "record id is invalid";
                Logger.Error(logMessage);
                return false;
            }

            // ok is captured by the lambda below and assigned inside it, so its value after the
            // await reflects whether a row was removed. The lambda's return value itself is
            // discarded.
            var ok = true;

            // remove item
            await Task.Run(async () =>
            {


                using (var dbContext = DbContextGenerator.Invoke())
                {
                    var ctx = (DbContext)dbContext;

                    using (await dbContext.Lock(DbLockName))
                    {
                        var item = dbContext.ZSALESFORCEUSER?.FirstOrDefault(i => id.Equals(i.ZIDENTIFIER));
                        if (item != null)
                        {
                            dbContext.ZSALESFORCEUSER.Remove(item);
                            ctx.SaveChanges();
                        }

                        ok = item != null;
                    }
                }

                return ok;
            });

            // Stops before the field cleanup when no main row was found.
            if (!ok)
            {
                return false;
            }

            // remove all fields
            sfu.FieldCollection.Clear();
            // FieldCollection was just emptied, so SaveFields removes the stored rows for this id
            // and adds none back.
            await SaveChildTablesFully(sfu);

            return true;
        }
        /// <summary>
        /// Returns active users with a non-blank record id, up to limit items. Hidden users are
        /// included only when findHidden is true. The filters run in memory after every matching
        /// row has been converted, and Take applies after filtering. With limit 100 and 150 active
        /// rows, only the first 100 in query order come back. A limit of 0 gives an empty list.
        /// </summary>
        public override async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null,
            bool findHidden = true,
            string sortClause = "", int limit = 100)
        {
            // A negative limit returns an empty list without touching the database.
            if (0 > limit)
            {
                return new List<T>();
            }

            // The task produces a List<SalesforceUser>. The trailing "as List<T>" yields that list
            // when T is SalesforceUser and null for any other T.
            return await Task.Run(async () =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            return new List<SalesforceUser>();
                        }

                        // With no where or sort clause, the whole table is read through EF.
                        // Otherwise a raw SELECT is built from the supplied clauses, and bindVars
                        // are passed as SQL parameters in order. A null bindVars becomes an empty
                        // parameter array.
                        var rows = string.IsNullOrWhiteSpace(whereClause) && string.IsNullOrWhiteSpace(sortClause)
                            ? dbContext.ZSALESFORCEUSER.ToList()
                            : dbContext.ZSALESFORCEUSER.SqlQuery("SELECT * FROM ZSALESFORCEUSER"
                                + (string.IsNullOrWhiteSpace(whereClause) ? string.Empty : $" WHERE {whereClause}")
                                + (string.IsNullOrWhiteSpace(sortClause) ? string.Empty : $" ORDER BY {sortClause}"),
                                (bindVars ?? new List<string>()).Cast<object>().ToArray()).ToList();
                        // Rows are converted before filtering because activity, hidden state and
                        // record id are read from the converted SalesforceUser, not from columns.
                        var found = rows
                            .Select(VelririxSalesforceUserConverter.ConvertDbToItem)
                            .Where(x => false == string.IsNullOrWhiteSpace(x.GetRecordId()) &&
                            true == x.IsActive() && (findHidden || false == x.IsHidden()))
                            .Take(limit).ToList();

                        foreach (var item in found)
                        {
                            // When isStop is set, the loop ends early. The remaining users are
                            // still returned, but without child fields loaded or synchronization.
                            if (isStop) break;
                            item.SetClientServicesProviders(ServiceProvider);
                            await LoadChildTablesFully(item);
                            Resolver.Synchronize(item);
                        }

                        return found;
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including SQL errors from the supplied clauses, is logged at
                    // Info level and turned into an empty list.
                    Logger.Info($"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                    return new List<SalesforceUser>();
                }
            }) as List<T>;
        }

        /// <summary>
        /// Same as GetAll with findHidden forced to false, so hidden users are excluded.
        /// </summary>
        public override async Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null,
            string sortClause = "", int limit = 100)
        {
            return await GetAll<T>(whereClause, bindVars, false, sortClause, limit);
        }
        /// <summary>
        /// Looks up one user by ZIDENTIFIER and returns it fully loaded, or null/default when the
        /// id is blank, no row matches, or an exception occurs. When skipMarkAsVisited is false,
        /// the visit time is stamped before loading. Unlike GetAll, it applies no active or hidden
        /// filtering; the findHidden parameter is not read by this body.
        /// </summary>
        public override async Task<T> GetByRecordId<T>(string id, bool findHidden = false, bool skipMarkAsVisited = true)
        {

            if (string.IsNullOrWhiteSpace(id))
            {
                return default(T);
            }

            // The result is boxed to object and then cast to T, because the lambda's type is
            // SalesforceUser rather than T.
            return (T)(object)await Task.Run(async () =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            throw new NoDbConnectionException();
                        }

                        // The Where is translated to SQL. ToList then brings the matching rows
                        // into memory before the converter method runs on them.
                        var item = dbContext.ZSALESFORCEUSER.Where(x => id.Equals(x.ZIDENTIFIER)).ToList()
                            .Select(VelririxSalesforceUserConverter.ConvertDbToItem).FirstOrDefault();

                        if (item == null)
                        {
                            return null;
                        }

                        // Marking as visited re-reads the tracked row under DbLockName, copies the
                        // converted item (with its new VisitedAt) onto it, and saves. The returned
                        // object carries the same timestamp.
                        if (false == skipMarkAsVisited)
                        {
                            var ctx = (DbContext)dbContext;
                            using (await dbContext.Lock(DbLockName))
                            {
                                item.SetVisitedAt(DateTime.UtcNow);
                                VelririxSalesforceUserConverter.UpdateItem(
                                    dbContext.ZSALESFORCEUSER.First(x => id.Equals(x.ZIDENTIFIER)), item);
                                ctx.SaveChanges();
                            }
                        }

                        item.SetClientServicesProviders(ServiceProvider);
                        await LoadChildTablesFully(item);
                        Resolver.Synchronize(item);
                        return item;
                    }
                }
                catch (Exception e)
                {
                    // A missing context, which raises NoDbConnectionException, also lands here and
                    // yields null.
                    Logger.Info($"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                    return null;
                }
            });

        }

        /// <summary>
        /// Returns the user whose ZLOCALMODIFIEDDATE is largest, or null when the table is empty.
        /// The whole table is loaded and sorted in memory. No try/catch wraps this method, so
        /// database errors reach the caller.
        /// </summary>
        public override async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited)
        {

            return (T)(object)await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    var mostRecent = dbContext.ZSALESFORCEUSER.ToList()
                        .OrderByDescending(x => x.ZLOCALMODIFIEDDATE)
                        .Select(VelririxSalesforceUserConverter.ConvertDbToItem)
                        .FirstOrDefault();

                    if (mostRecent == null)
                    {
                        return null;
                    }

                    // Same visit-stamping steps as GetByRecordId, keyed by the most recent row's
                    // record id.
                    if (false == skipMarkAsVisited)
                    {
                        var id = mostRecent.GetRecordId();
                        var ctx = (DbContext)dbContext;
                        using (await dbContext.Lock(DbLockName))
                        {
                            mostRecent.SetVisitedAt(DateTime.UtcNow);
                            VelririxSalesforceUserConverter.UpdateItem(
                                dbContext.ZSALESFORCEUSER.First(x => id.Equals(x.ZIDENTIFIER)), mostRecent);
                            ctx.SaveChanges();
                        }
                    }

                    mostRecent.SetClientServicesProviders(ServiceProvider);
                    await LoadChildTablesFully(mostRecent);
                    Resolver.Synchronize(mostRecent);
                    return mostRecent;
                }
            });


        }

        /// <summary>
        /// Returns the users whose ZIDENTIFIER appears in recordList, in table order. A null or
        /// empty list returns an empty result without a query. Duplicate ids in recordList do not
        /// duplicate results, because the filter runs over rows. Ids with no row are simply absent.
        /// </summary>
        public override async Task<IList<T>> GetMultiple<T>(IList<string> recordList)
        {
            if (recordList == null || false == recordList.Any())
            {
                return new List<T>();
            }

            var found = await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    // The whole table is materialised first, and the Contains check then runs in
                    // memory against the caller's list.
                    var ret = dbContext.ZSALESFORCEUSER.ToList()
                        .Where(x => recordList.Contains(x.ZIDENTIFIER))
                        .Select(VelririxSalesforceUserConverter.ConvertDbToItem).ToList();

                    foreach (var item in ret)
                    {
                        item.SetClientServicesProviders(ServiceProvider);
                        await LoadChildTablesFully(item);
                        Resolver.Synchronize(item);
                    }

                    return ret;
                }
            }) as List<T>;

            // found can be null when T is not SalesforceUser, hence the null-conditional Count in
            // the log.
            Logger.Info($"GetMultiple() returning {found?.Count} items");
            return found;
        }

        /// <summary>
        /// Returns up to limit non-hidden users, newest ZLOCALMODIFIEDDATE first. It sorts the full
        /// table in memory. It does not check activity or record id, unlike GetAll.
        /// </summary>
        public override async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100)
        {

            if (0 > limit)
            {
                return new List<T>();
            }

            return await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    // Sorting happens before conversion, hidden filtering after it, and Take last.
                    // With limit 10 and the three newest rows hidden, the 4th to 13th newest are
                    // returned.
                    var found = dbContext.ZSALESFORCEUSER.ToList()
                        .OrderByDescending(x => x.ZLOCALMODIFIEDDATE)
                        .Select(VelririxSalesforceUserConverter.ConvertDbToItem)
                        .Where(x => false.Equals(x.IsHidden()))
                        .Take(limit).ToList();

                    foreach (var item in found)
                    {
                        item.SetClientServicesProviders(ServiceProvider);
                        await LoadChildTablesFully(item);
                        Resolver.Synchronize(item);
                    }

                    return found;
                }
            }) as List<T>;

        }

        /// <summary>
        /// Returns up to limit users for syncing, with no filter on hidden, active or tombstone
        /// state.
        /// </summary>
        public override async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100)
        {

            return await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    // A method group cannot become an expression tree, so this Select binds to the
                    // in-memory LINQ overload. Rows stream from the database and are converted one
                    // by one, and Take stops after limit items. A negative limit gives an empty
                    // list.
                    var allItems = dbContext.ZSALESFORCEUSER
                        .Select(VelririxSalesforceUserConverter.ConvertDbToItem).Take(limit).ToList();

                    foreach (var user in allItems)
                    {
                        user.SetClientServicesProviders(ServiceProvider);
                        await LoadChildTablesFully(user);
                        Resolver.Synchronize(user);
                    }

                    return allItems;
                }
            }) as List<T>;
        }

        /// <summary>
        /// Upserts each item in order. A failure on one item does not stop the rest. An empty list
        /// returns true.
        /// </summary>
        public override async Task<bool> MergeToDb<T>(IList<T> amos)
        {

            Logger.Debug($"Merging SF users into DB : {amos.Count}");
            var ret = true;
            foreach (var amo in amos)
            {
                // Using &= (not &&) ensures MergeToDb runs for every item. The overall result is
                // true only if all succeeded; with results true, false, true it ends false.
                ret &= await MergeToDb(amo);
            }

            Logger.Debug($"Merged SF users into DB : {amos.Count}");

            return ret;
        }

        /// <summary>
        /// Upsert for one user. An existing row is updated in place from the object; otherwise a
        /// new row is added. Either way, the field rows are then replaced. It returns false on a
        /// bad cast, a blank id, or any exception, including a missing context.
        /// </summary>
        private async Task<bool> MergeToDb<T>(T amo)
        {
            var logString = $"MergeToDb<{amo.GetType()}>(): ";

            if (!(amo is SalesforceUser sfu))
            {
                var logMessage = $"{logString}object({amo.GetType()}) can't be cast to SalesforceUser";
                Logger.Error(logMessage, new InvalidCastException(logMessage));
                return false;
            }

            var id = sfu.GetRecordId();
            logString = $"MergeToDb<{amo.GetType()}>({id}): ";

            if (string.IsNullOrWhiteSpace(sfu.GetRecordId()))
            {
                var logMessage = logString + "record id is invalid";
                Logger.Error(logMessage, new ArgumentNullException(logMessage));
                return false;
            }

            return await Task.Run(async () =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            throw new NoDbConnectionException();
                        }

                        var ctx = (DbContext)dbContext;

                        // The lookup and the choice between update and insert happen under
                        // DbLockName, so a concurrent Create or MergeToDb for the same id cannot
                        // insert a second row between them.
                        using (await dbContext.Lock(DbLockName))
                        {
                            var item = dbContext.ZSALESFORCEUSER?.FirstOrDefault(i => id.Equals(i.ZIDENTIFIER));
                            if (item != null)
                            {
                                VelririxSalesforceUserConverter.UpdateItem(item, sfu);
                                ctx.SaveChanges();
                            }
                            else
                            {
                                var itemToAdd = VelririxSalesforceUserConverter.ConvertItemToDb(sfu);
                                dbContext.ZSALESFORCEUSER.Add(itemToAdd);
                                ctx.SaveChanges();
                            }
                        }

                        // now, update child tables
                        await SaveChildTablesFully(sfu);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Logger.Info($"Merge to db : Failed - Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                    return false;
                }
            });
        }

        /// <summary>
        /// Case-insensitive substring search over first name, last name and company name. A null or
        /// blank term matches every row that passes whereClause. Results have a non-blank record id
        /// and their child fields loaded. This method does not call Resolver.Synchronize on them,
        /// and the subtypes argument is not read here.
        /// </summary>
        public override async Task<IList<T>> Search<T>(string term,
            IList<string> subtypes, string whereClause, IList<string> bindVars)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            throw new NoDbConnectionException();
                        }

                        // Example: the term "  Ann " becomes "ann" and matches a row whose
                        // ZFIRSTNAME is "Joanna".
                        var key = term?.Trim().ToLower();
                        var rows = string.IsNullOrWhiteSpace(whereClause)
                            ? dbContext.ZSALESFORCEUSER.ToList()
                            : dbContext.ZSALESFORCEUSER.SqlQuery($"SELECT * FROM ZSALESFORCEUSER WHERE {whereClause}",
                                (bindVars ?? new List<string>()).Cast<object>().ToArray()).ToList();
                        // Null name columns are skipped by the "== true" comparison rather than
                        // throwing. The text filter runs on raw rows before conversion; the
                        // record-id filter runs after it.
                        var found = rows
                            .Where(x => string.IsNullOrEmpty(key) || new[] { x.ZFIRSTNAME, x.ZLASTNAME, x.ZCOMPANYNAME }.Any(v => v?.ToLower().Contains(key) == true))
                            .Select(VelririxSalesforceUserConverter.ConvertDbToItem)
                            .Where(x => false == string.IsNullOrWhiteSpace(x.GetRecordId()))
                            .ToList();

                        foreach (var item in found)
                        {
                            item.SetClientServicesProviders(ServiceProvider);
                            await LoadChildTablesFully(item);
                        }

                        return found;
                    }
                }
                catch (Exception e)
                {
                    Logger.Info($"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                    return new List<SalesforceUser>();
                }
            }) as List<T>;
        }

        /// <summary>
        /// Database-side search on first or last name containing the trimmed, lower-cased text. It
        /// excludes tombstoned rows and rows with a null or empty ZIDENTIFIER. A null or whitespace
        /// search text returns an empty list without a query.
        /// </summary>
        public override async Task<List<T>> SearchByFirstNameLastName<T>(string userSearchText,
                int maxResults = 20)
        {
            var searchKey = userSearchText?.Trim().ToLower();
            if (string.IsNullOrWhiteSpace(searchKey))
            {
                return new List<T>();
            }

            return await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    // This whole predicate and the Take are translated to SQL, so at most
                    // maxResults rows leave the database. Conversion happens only after ToList.
                    // For example, "smi" with maxResults 20 returns up to 20 rows whose first or
                    // last name contains "smi".
                    var result = dbContext.ZSALESFORCEUSER.Where(x => (false == (x.ZIDENTIFIER == null || x.ZIDENTIFIER == string.Empty) && x.ZISTOMBSTONED == 0) &&
                            ((x.ZFIRSTNAME != null && x.ZFIRSTNAME.ToLower().Contains(searchKey)) ||
                             (x.ZLASTNAME != null && x.ZLASTNAME.ToLower().Contains(searchKey))))
                        .Take(maxResults).ToList()
                        .Select(VelririxSalesforceUserConverter.ConvertDbToItem).ToList();

                    foreach (var res in result)
                    {
                        res.SetClientServicesProviders(ServiceProvider);
                        await LoadChildTablesFully(res);
                        Resolver.Synchronize(res);
                    }

                    return result;
                }
            }) as List<T>;

        }
       
        /// <summary>
        /// Counts rows with the same condition SearchByFirstNameLastName uses: not tombstoned and a
        /// non-empty identifier. The count is done by the database.
        /// </summary>
        public override async Task<int> GetRecordsCount()
        {
            return await Task.Run(async () =>
            {

                using (var dbContext = DbContextGenerator.Invoke())
                {
                    return dbContext.ZSALESFORCEUSER.Count(x => (false == (x.ZIDENTIFIER == null || x.ZIDENTIFIER == string.Empty) && x.ZISTOMBSTONED == 0));
                }
            });
        }
        /// <summary>
        /// Replaces an existing user row by deleting it and inserting a freshly converted one, then
        /// rewrites the field rows. If no row with the id exists, nothing is inserted and the
        /// result is false, so Update never creates a user.
        /// </summary>
        public override async Task<bool> Update<T>(T amo)
        {
            var logString = $"Update<{amo.GetType()}>(): ";

            if (!(amo is SalesforceUser sfu))
            {
                var logMessage = $"{logString}Can't cast {amo.GetType()} to AbstractContact";
                Logger.Error(logMessage, new InvalidCastException(logMessage));
                return false;
            }

            var id = sfu.GetRecordId();
            logString = $"Update<{amo.GetType()}>({id}): ";

            if (string.IsNullOrWhiteSpace(id))
            {
                var logMessage = logString + "record id is invalid";
                Logger.Error(logMessage, new ArgumentException(logMessage));
                return false;
            }

            var ok = await Task.Run(async () =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            throw new NoDbConnectionException();
                        }

                        var ctx = (DbContext)dbContext;

                        using (await dbContext.Lock(DbLockName))
                        {
                            // remove previous record
                            var item = dbContext.ZSALESFORCEUSER?.FirstOrDefault(i => id.Equals(i.ZIDENTIFIER));
                            // The remove and the add are saved separately but both run under
                            // DbLockName, so other locked writers see either the old row or the
                            // new one.
                            if (item != null)
                            {
                                dbContext.ZSALESFORCEUSER.Remove(item);
                                ctx.SaveChanges();

                                item = VelririxSalesforceUserConverter.ConvertItemToDb(sfu);
                                dbContext.ZSALESFORCEUSER.Add(item);
                                ctx.SaveChanges();
                            }

                            // item now refers to the newly added row when a row existed, and is
                            // still null when none did.
                            return item != null;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Info($"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                    return false;
                }
            });

            // Field rows are only rewritten when the main row was replaced.
            if (ok)
            {
                await SaveChildTablesFully(sfu);
            }

            return ok;
        }
        public override async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
        {
        }

        /// <summary>
        /// Returns the first row flagged ZISCURRENTUSER == 1, loaded with its child fields. When no
        /// row has the flag, First throws; the catch logs that and returns null. With several
        /// flagged rows, whichever the database returns first is used.
        /// </summary>
        public override async Task<SalesforceUser> GetCurrentUser()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            throw new NoDbConnectionException();
                        }

                        var item = VelririxSalesforceUserConverter.ConvertDbToItem(
                            dbContext.ZSALESFORCEUSER.First(x => x.ZISCURRENTUSER == 1));

                        if (item != null)
                        {
                            item.SetClientServicesProviders(ServiceProvider);
                            await LoadChildTablesFully(item);
                        }

                        return item;
                    }
                }
                catch (Exception e)
                {
                    Logger.Info($"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                    return null;
                }
            });
        }

        /// <summary>
        /// Returns the stored field rows for a user as SalesforceUserField objects. A blank id
        /// returns an empty list. If the context exposes no ZSALESFORCEUSERFIELD set, the
        /// null-conditional chain yields null.
        /// </summary>
        public override async Task<IList<SalesforceUserField>> GetFieldsByRecordId(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return new List<SalesforceUserField>();
            }

            return await Task.Run(async () =>
            {
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    // The read is done while holding DbLockName, the main-row lock, not the
                    // DbFieldsLockName lock that SaveFields uses.
                    using (await dbContext.Lock(DbLockName))
                    {
                        return dbContext.ZSALESFORCEUSERFIELD?.Where(i => id.Equals(i.ZUSER)).ToList().Select(VelririxSalesforceUserFieldConverter.ConvertDbToItem).ToList();
                    }
                }
            });
        }

        /// <summary>
        /// Looks up a profile's ZNAME by identifier. It returns null when no profile matches and
        /// string.Empty when an exception occurs. There is no await, so the query runs
        /// synchronously on the caller's thread.
        /// </summary>
        public override async Task<string> GetProfileName(string profileId)
        {
            try
            {
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    return dbContext.ZPROFILE.FirstOrDefault(x => x.ZIDENTIFIER == profileId)?.ZNAME;
                }
            }
            catch (Exception e)
            {
                Logger.Info($"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the emails stored for a user (ZCONTACTEMAIL rows whose ZUSER is the user).
        /// </summary>
        public override async Task<IList<Email>> GetEmailsByRecordId(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                return new List<Email>();
            }

            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    // The ZUSER filter runs in the database. The converter is applied after ToList
                    // because it runs in memory.
                    return (IList<Email>)dbContext.ZCONTACTEMAIL.Where(x => x.ZUSER == userId).ToList()
                        .Select(VelririxEmailConverter.ConvertDbToItem).ToList();
                }
            });
        }

        /// <summary>
        /// Gets the phones stored for a user (ZCONTACTPHONE rows whose ZUSER is the user).
        /// </summary>
        public override async Task<IList<Phone>> GetPhonesByRecordId(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                return new List<Phone>();
            }

            return await Task.Run(() =>
            {
                using (var dbContext = DbContextGenerator.Invoke())
                {
                    // Same pattern as GetEmailsByRecordId, applied to the phone table.
                    return (IList<Phone>)dbContext.ZCONTACTPHONE.Where(x => x.ZUSER == userId).ToList()
                        .Select(VelririxPhoneConverter.ConvertDbToItem).ToList();
                }
            });
        }

        /// <summary>
        /// Searches users by first and last name, active or not.
        /// </summary>
        public override async Task<IList<SalesforceUser>> SearchUsers(string term)
        {
            // Passes int.MaxValue as the cap, so every match is returned. The delegated search
            // still skips tombstoned rows and rows with an empty identifier, and a blank term
            // gives an empty list.
            return await SearchByFirstNameLastName<SalesforceUser>(term, int.MaxValue) ?? new List<SalesforceUser>();
        }

        /// <summary>
        /// Not reached by any caller: users are searched through SearchByFirstNameLastName and CxUserRepo.
        /// </summary>
        public override Task<SearchIndexDetails> GetSearchIndexDetails()
        {
            throw new NotSupportedException("ServiceSalesforceUserRepository.GetSearchIndexDetails: users are searched by name.");
        }

        /// <summary>
        /// Copies a user's stored data into its properties in a fixed order: field rows first, then
        /// emails, then phones. When keys coincide, the phone value is the last one set. A blank id
        /// or a missing context returns without changes, and exceptions are logged and swallowed,
        /// so callers can receive a partly loaded user.
        /// </summary>
        private async Task LoadFields(SalesforceUser sfu)
        {
            var id = sfu.GetRecordId();
            if (string.IsNullOrWhiteSpace(id))
            {
                var logMessage = "record id is invalid";
                Logger.Error(logMessage, new ArgumentException(logMessage));
                return;
            }

            await Task.Run(() =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            return;
                        }

                        // A null table set is treated as empty, so a user with no stored fields
                        // simply gets no properties from this step.
                        var fields = dbContext.ZSALESFORCEUSERFIELD?.Where(x => id.Equals(x.ZUSER)).ToList() ??
                                          new List<ZSALESFORCEUSERFIELD>();

                        foreach (var field in fields)
                        {
                            if (isStop) return;
                            // feels a little weird that these fields are added to the item without "distinguishing" them
                            // but standard fields are not supposed to have a clash, and custom fields
                            // should (minimally) be distinguished by a __c suffix.
                            sfu.SetProperty(field.ZKEY, field.ZVALUE);
                        }

                        // Email and phone rows are keyed by their own ZKEY. SaveFields never
                        // writes these tables; it only writes ZSALESFORCEUSERFIELD.
                        var emails = dbContext.ZCONTACTEMAIL?.Where(x => id.Equals(x.ZUSER)).ToList() ??
                                      new List<ZCONTACTEMAIL>();

                        if (emails.Any())
                        {
                            foreach (var email in emails)
                            {
                                sfu.SetProperty(email.ZKEY, email.ZEMAIL);
                            }
                        }

                        var phones = dbContext.ZCONTACTPHONE?.Where(x => id.Equals(x.ZUSER)).ToList() ??
                                     new List<ZCONTACTPHONE>();

                        if (phones.Any())
                        {
                            foreach (var phone in phones)
                            {
                                sfu.SetProperty(phone.ZKEY, phone.ZPHONENUMBER);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Info($"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                }
            });
        }

        /// <summary>
        /// Currently only loads fields. Every reader in this class goes through this method.
        /// </summary>
        private async Task LoadChildTablesFully(SalesforceUser sfu)
        {
            await LoadFields(sfu);
        }

        /// <summary>
        /// Does nothing for a null user and only logs for a blank record id. Otherwise it
        /// synchronizes the object with Resolver before its fields are written, so the saved values
        /// are whatever the object holds after that call.
        /// </summary>
        private async Task SaveChildTablesFully(SalesforceUser sfu)
        {
            if (sfu == null) return;
            if (string.IsNullOrWhiteSpace(sfu.GetRecordId()))
            {
                var logMessage = "record id is invalid";
                Logger.Error(logMessage, new ArgumentException(logMessage));
                return;
            }

            Resolver.Synchronize(sfu);

            await SaveFields(sfu);
        }

        /// <summary>
        /// Replaces all ZSALESFORCEUSERFIELD rows for the user with one row per key in
        /// FieldCollection. Each value is stored via ToString, and null values are stored as null.
        /// An empty collection leaves the user with no field rows, which is how Delete clears them.
        /// </summary>
        private async Task SaveFields(SalesforceUser sfu)
        {
            var id = sfu.GetRecordId();

            await Task.Run(async () =>
            {
                // The keys and values are copied into a list before the context opens, so the
                // later database steps work from a fixed copy.
                var fields = new List<SalesforceUserField>();

                foreach (var key in sfu.FieldCollection.Keys)
                {
                    fields.Add(new SalesforceUserField(id, key, sfu.GetProperty(key)?.ToString()));
                }

                using (var dbContext = DbContextGenerator.Invoke())
                {
                    var ctx = (DbContext)dbContext;
                    // Uses DbFieldsLockName so field rewrites for any user are serialized with
                    // each other without holding the main-row lock.
                    using (await dbContext.Lock(DbFieldsLockName))
                    {
                        // remove all Fields
                        var field1 = dbContext.ZSALESFORCEUSERFIELD.Where(x => id.Equals(x.ZUSER)).ToList();
                        var field2 = fields.Select(VelririxSalesforceUserFieldConverter.ConvertItemToDb).ToList();

                        // The old rows are removed and saved before the new ones are added.
                        // Re-adding the same keys for the same user therefore does not conflict
                        // with rows still pending deletion.
                        dbContext.ZSALESFORCEUSERFIELD.RemoveRange(field1);
                        ctx.SaveChanges();
                        dbContext.ZSALESFORCEUSERFIELD.AddRange(field2);
                        ctx.SaveChanges();
                    }
                }
            });
        }
    }
}
