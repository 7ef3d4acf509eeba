/*
 * Implements the custom-object repository by forwarding each overridden operation to a private
 * nested client instead of querying the database context handed to the base class. The constructor
 * builds that client with a fixed port of 3900, so every request target is the loopback stem
 * followed by :3900. Several client methods check their arguments first: some reject missing
 * record ids or all-empty filters with InvalidOperationException, and some return an empty list
 * for a bad limit or an empty input collection. Past those checks, each client method logs the
 * request text and throws. Failures inside try blocks are logged at Fatal and rethrown unchanged,
 * so callers see the original exception.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Models.CoreModel;
using NorvoRo;

namespace Shared.Data.Repository.Client
{
    /// <summary>
    /// Each override here is a single await on _webClient. The base constructor still receives the
    /// context factory, the providers and the log factory.
    /// </summary>
    public class ClientCustomObjectRepository : CustomObjectRepository
    {
        /// <summary>
        /// Created once in the constructor and shared by all calls. It holds only a URI string and
        /// a logger, so there is no per-request state.
        /// </summary>
        private readonly CustomObjectWebClient _webClient;

        /// <summary>
        /// csp defaults to null and goes straight to the base constructor with the other
        /// dependencies. The base constructor runs before this body.
        /// </summary>
        public ClientCustomObjectRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null) 
            : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Info("N-Tier Custom Object Repo Proxy Created");

            // This value, not the client's default parameter, decides the port actually used,
            // because it is always passed explicitly below.
            const int port = 3900;

            _webClient = new CustomObjectWebClient(logFactory, port);


        }
        /// <summary>
        /// The client's methods constrain T to IModelObject, so these calls compile only because
        /// the base declaration imposes at least that constraint on T.
        /// </summary>
        public override async Task<bool> Create<T>(T amo)
        {
            return await _webClient.Create(amo);
        }

        public override async Task<bool> Delete<T>(T amo)
        {
            return await _webClient.Delete(amo);
        }

        /// <summary>
        /// The parameterless overload picks up the client's defaults: empty where and sort clauses,
        /// null bind variables, findHidden false and limit 100.
        /// </summary>
        public override async Task<IList<T>> GetAll<T>()
        {
            return await _webClient.GetAll<T>();
        }

        public override async Task<IList<T>> GetAll<T>(string whereClause, IList<string> bindVars, bool findHidden, string sortClause, int limit)
        {
            return await _webClient.GetAll<T>(whereClause, bindVars, findHidden, sortClause, limit);
        }

        /// <summary>
        /// Reuses the client's GetAll with findHidden forced to false, so it shares GetAll's guard:
        /// a negative limit yields an empty list.
        /// </summary>
        public override async Task<IList<T>> GetAllNonHidden<T>(string whereClause, IList<string> bindVars, string sortClause, int limit)
        {
            return await _webClient.GetAll<T>(whereClause, bindVars, false, sortClause, limit);
        }

        /// <summary>
        /// Relies on the client's defaults of findHidden false and skipMarkAsVisited true.
        /// </summary>
        public override async Task<T> GetByRecordId<T>(string recordId)
        {
            return await _webClient.GetByRecordId<T>(recordId);
        }

        public override async Task<T> GetByRecordId<T>(string recordId, bool findHidden, bool skipMarkAsVisited)
        {
            return await _webClient.GetByRecordId<T>(recordId, findHidden, skipMarkAsVisited);
        }

        public override async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited)
        {
            return await _webClient.GetLatestRecordInDb<T>(skipMarkAsVisited);
        }

        public override async Task<IList<T>> GetMultiple<T>(IList<string> recordList)
        {
            return await _webClient.GetMultiple<T>(recordList);
        }

        public override async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit)
        {
            return await _webClient.GetRecentRecordsNonHidden<T>(whereClause, bindVars, limit);
        }

        public override async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit)
        {
            return await _webClient.GetRecordsToSyncFullyLoaded<T>(limit);
        }

        public override async Task<SearchIndexDetails> GetSearchIndexDetails()
        {
            return await _webClient.GetSearchIndexDetails();
        }

        public override async Task<bool> MergeToDb<T>(IList<T> amo)
        {
            return await _webClient.MergeToDb(amo);
        }

        public override async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars)
        {
            return await _webClient.Search<T>(term, subtypes, whereClause, bindVars);
        }

        public override async Task<bool> Update<T>(T amo)
        {
            return await _webClient.Update<T>(amo);
        }

        /// <summary>
        /// A null or empty map makes the client return at once, so this completes without any
        /// logging.
        /// </summary>
        public override async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
        {
            await _webClient.UpdateRecordsAsSynced(recordIdToLocalModifiedDateMap);
        }


        /// <summary>
        /// Holds only the target URI and a logger, both set in the constructor. ServiceUri is read
        /// only to build log and exception text.
        /// </summary>
        private class CustomObjectWebClient
        {
            private const string ServiceUriStem = "https://127.0.0.1";

            private string ServiceUri { get; }

            private IVelririxLogger Logger { get; }

            public CustomObjectWebClient(IVelririxLogFactory logFactory, int port = 3900) 
            {
                Logger = logFactory.Create(this);
                // The stem and port are joined with a colon, for example port 3900 yields the stem
                // followed by :3900, with no trailing slash.
                ServiceUri = $"{ServiceUriStem}:{port}";
                Logger.Info("N-Tier Client Contact Web Client using request target = [" + ServiceUri + "]...");
            }


            /// <summary>
            /// A null, empty or whitespace record id raises InvalidOperationException inside the
            /// try block, so it is also logged at Fatal before being rethrown. A null amo makes the
            /// GetRecordId call throw, and that exception goes through the same catch.
            /// </summary>
            public async Task<bool> Create<T>(T amo) where T : IModelObject
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(amo.GetRecordId()))
                    {
                        throw new InvalidOperationException("RecordId is empty, and cannot be!");
                    }

                    // The record id is placed in the message, so both the Info entry and the
                    // exception text identify the record.
                    var errorMessage = "[NotImplementedException] Sending Create(" + amo.GetRecordId() + ") request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
                }
                catch (Exception exc)
                {
                    Logger.Fatal("[Exception][" + exc.Message + "]");
                    // A bare throw keeps the original exception type and stack trace, while the
                    // Fatal line records only its message.
                    throw;
                }

                return false;
            }

            /// <summary>
            /// Uses the same guard and logging as Create, with the record id placed in the Delete
            /// message.
            /// </summary>
            public async Task<bool> Delete<T>(T amo) where T : IModelObject
            {

                try
                {
                    if (String.IsNullOrWhiteSpace(amo.GetRecordId()))
                    {
                        throw new InvalidOperationException("RecordId is empty, and cannot be!");
                    }

                    var errorMessage = "[NotImplementedException] Sending Delete(" + amo.GetRecordId() + ") request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
                }
                catch (Exception exc)
                {
                    Logger.Fatal("[Exception][" + exc.Message + "]");
                    throw;
                }
                return false;

            }


            /// <summary>
            /// This method has no try block, so nothing here is logged at Fatal. A negative limit
            /// returns a new empty list without logging. Zero passes this check, whereas
            /// GetRecordsToSyncFullyLoaded also treats zero as empty.
            /// </summary>
            public async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = false, string sortClause = "", int limit = 100) where T : IModelObject
            {
                if (limit < 0)
                {
                    return new List<T>();
                }
                var errorMessage = "[NotImplementedException] Sending GetAll(...) request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
            }

            /// <summary>
            /// Validates the id string itself rather than a model object. The guard's exception is
            /// caught, logged at Fatal and rethrown.
            /// </summary>
            public async Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) where T : IModelObject
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(recordId))
                    {
                        throw new InvalidOperationException("RecordId is empty, and cannot be!");
                    }
                    var errorMessage = "[NotImplementedException] Sending GetByRecordId() request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
                }
                catch (Exception exc)
                {
                    Logger.Fatal("[Exception][" + exc.Message + "]");
                    throw;
                }
                return default(T);
            }


            /// <summary>
            /// There is no argument check, so every call produces the Info entry and then the Fatal
            /// entry in the catch.
            /// </summary>
            public async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited)
                where T : IModelObject
            {
                try
                {
                    var errorMessage = "[NotImplementedException] Sending GetLatestRecordInDb() request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
                }
                catch (Exception exc)
                {
                    Logger.Fatal("[Exception][" + exc.Message + "]");
                    throw;
                }
                return default(T);
            }

            
            /// <summary>
            /// A null or empty id list short-circuits to a new empty list, so an empty selection
            /// produces no log entry.
            /// </summary>
            public async Task<IList<T>> GetMultiple<T>(IList<string> recordList) where T : IModelObject
            {

                if (recordList == null || !recordList.Any())
                {
                    return new List<T>();
                }
                var errorMessage = "[NotImplementedException] Sending GetMultiple() request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
            }


            /// <summary>
            /// The filter is rejected only when both parts are empty, so a blank whereClause with
            /// at least one bind variable passes. This check runs before the limit check: all-empty
            /// filters with limit -1 still throw instead of returning an empty list.
            /// </summary>
            public async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit) where T : IModelObject
            {
                if (String.IsNullOrWhiteSpace(whereClause) &&
                    (bindVars == null || !bindVars.Any()))
                {
                    throw new InvalidOperationException("parameters are all null or empty, and cannot be!");
                }

                if (limit < 0)
                {
                    return new List<T>();
                }

                var errorMessage = "[NotImplementedException] Sending GetRecentRecordsNonHidden() request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
            }

            /// <summary>
            /// The bound here is 1, so a limit of 0 or below returns an empty list. For example,
            /// limit 0 returns empty here, while GetAll with limit 0 goes on to the request step.
            /// </summary>
            public async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit) where T : IModelObject
            {
                if (limit < 1)
                {
                    return new List<T>();
                }
                var errorMessage = "[NotImplementedException] Sending GetRecordsToSyncFullyLoaded() request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
            }


            /// <summary>
            /// The message is logged at Info and then at Fatal, and the catch adds another Fatal
            /// entry carrying the same text.
            /// </summary>
            public async Task<SearchIndexDetails> GetSearchIndexDetails()
            {
                try
                {
                    var errorMessage = "[NotImplementedException] Sending GetSearchIndexDetails() request to " + ServiceUri;
                    Logger.Info(errorMessage);
                    Logger.Fatal(errorMessage);
                    throw new NotImplementedException(errorMessage);
                }
                catch (Exception exc)
                {
                    Logger.Fatal("[Exception][" + exc.Message + "]");
                    throw;
                }
                return default(SearchIndexDetails);
            }


            /// <summary>
            /// There is no null or empty check on the list, unlike GetMultiple, so any input
            /// reaches the logging step.
            /// </summary>
            public async Task<bool> MergeToDb<T>(IList<T> amo) where T : IModelObject
            {

                try
                {
                    var errorMessage = "[NotImplementedException] Sending Update() request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
                }
                catch (Exception exc)
                {
                    Logger.Fatal("[Exception][" + exc.Message + "]");
                    throw;
                }
                return false;
            }


            /// <summary>
            /// Throws only when all four inputs are empty, for example a blank term, empty
            /// subtypes, a blank whereClause and null bindVars. Any one non-empty input lets the
            /// call proceed. With no try block, this exception is not logged.
            /// </summary>
            public async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) where T : IModelObject
            {
                if (String.IsNullOrWhiteSpace(term) &&
                    (subtypes == null || !subtypes.Any()) &&
                    String.IsNullOrWhiteSpace(whereClause) &&
                    (bindVars == null || !bindVars.Any()))
                {
                    throw new InvalidOperationException("parameters are all null or empty, and cannot be!");
                }

                var errorMessage = "[NotImplementedException] Sending Search() request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
            }

            /// <summary>
            /// Uses the same record-id guard as Create and Delete. The guard's exception is logged
            /// at Fatal and rethrown.
            /// </summary>
            public async Task<bool> Update<T>(T amo) where T : IModelObject
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(amo.GetRecordId()))
                    {
                        throw new InvalidOperationException("RecordId is empty, and cannot be!");
                    }

                    var errorMessage = "[NotImplementedException] Sending Update() request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
                }
                catch (Exception exc)
                {
                    Logger.Fatal("[Exception][" + exc.Message + "]");
                    throw;
                }
                return false;
            }

            /// <summary>
            /// The check uses Keys.Any(), so a map with any entry proceeds whatever its long values
            /// are. A null or empty map returns a completed task without logging.
            /// </summary>
            public async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
            {
                if (recordIdToLocalModifiedDateMap == null ||
                    !recordIdToLocalModifiedDateMap.Keys.Any())
                {
                    return;
                }

                var errorMessage = "[NotImplementedException] Sending UpdateRecordsAsSynced() request to " + ServiceUri; Logger.Info(errorMessage); throw new NotImplementedException(errorMessage);
            }
        }

    }
}
#pragma warning restore 1591
