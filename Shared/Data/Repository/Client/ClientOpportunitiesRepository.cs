/*
 * Sends every client-side opportunity repository operation to a private nested web client rather
 * than to the database context generator that the constructor passes to the base repository. Each
 * override hands its arguments to the matching web client method unchanged, except
 * GetAllNonHidden, which fixes findHidden to false. The web client keeps only a logger and a
 * target URI built once from a fixed stem and a port. Its methods check their inputs, return empty
 * results or return early for some empty inputs, and otherwise log a message naming the target and
 * throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using NorvoRo;

namespace Shared.Data.Repository.Client
{
    public class ClientOpportunitiesRepository : OpportunitiesRepository
    {
        /// <summary>
        /// Created once in the constructor and used by every override, so all operations on one
        /// repository instance go to the same target URI.
        /// </summary>
        private readonly OpportunityWebClient _webClient;

        /// <summary>
        /// The base constructor runs first with all arguments, including the optional csp, so the
        /// inherited Logger already exists when the next line uses it.
        /// </summary>
        public ClientOpportunitiesRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null) : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Info("N-Tier Opportunities (Client-Side) Repo Created");
            // Only the log factory is passed, so the client takes its default port and the target
            // is fixed for the life of this repository.
            _webClient = new OpportunityWebClient(logFactory);
        }

        public override async Task<bool> Create<T>(T amo) => await _webClient.Create(amo);

        public override async Task<bool> Delete<T>(T amo) => await _webClient.Delete(amo);

        /// <summary>
        /// The repository's findHidden default is true and the web client's is false. Because the
        /// value is always passed on explicitly, a caller who omits it gets true.
        /// </summary>
        public override async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100) => await _webClient.GetAll<T>(whereClause, bindVars, findHidden, sortClause, limit);

        /// <summary>
        /// Differs from GetAll only in sending findHidden as false. The other arguments pass
        /// through as given.
        /// </summary>
        public override async Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null, string sortClause = "", int limit = 100) => await _webClient.GetAll<T>(whereClause, bindVars, false, sortClause, limit);

        public override async Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) => await _webClient.GetByRecordId<T>(recordId, findHidden, skipMarkAsVisited);

        public override async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) => await _webClient.GetLatestRecordInDb<T>(skipMarkAsVisited);

        public override async Task<IList<T>> GetMultiple<T>(IList<string> recordList) => await _webClient.GetMultiple<T>(recordList);

        public override async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100) => await _webClient.GetRecentRecordsNonHidden<T>(whereClause, bindVars, limit);

        public override async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100) => await _webClient.GetRecordsToSyncFullyLoaded<T>(limit);

        public override async Task<SearchIndexDetails> GetSearchIndexDetails() => await _webClient.GetSearchIndexDetails();

        public override async Task<bool> MergeToDb<T>(IList<T> amo) => await _webClient.MergeToDb(amo);

        public override async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) => await _webClient.Search<T>(term, subtypes, whereClause, bindVars);

        public override async Task<bool> Update<T>(T amo) => await _webClient.Update(amo);

        /// <summary>
        /// A null or empty map makes the web client return at once without logging, so this
        /// override then completes normally.
        /// </summary>
        public override async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap) => await _webClient.UpdateRecordsAsSynced(recordIdToLocalModifiedDateMap);

        public override async Task<OpportunityRole> GetOpportunityRoleByEffectivePrimaryKey(string opportunityId, string contactId, string roleString) => await _webClient.GetOpportunityRoleByEffectivePrimaryKey(opportunityId, contactId, roleString);

        public override async Task<IEnumerable<Opportunity>> GetOpportunities(SharedConstants.OpportunitiesShowType opportunitiesShowType) => await _webClient.GetOpportunities(opportunitiesShowType);

        public override async Task<JObject[]> GetSyncPendingItems() => await _webClient.GetSyncPendingItems();

        public override async Task<IEnumerable<Opportunity>> ListAll() => await _webClient.ListAll();
        public override async Task MarkPendingSyncsDone(IList<string> ids) => await _webClient.MarkPendingSyncsDone(ids);

        public override async Task<bool> MergeToDb(Opportunity opportunity) => await _webClient.MergeToDb(opportunity);

        public override async Task<List<Opportunity>> SearchOpportunities(string term, SharedConstants.OpportunitiesShowType opportunitiesShowType) => await _webClient.SearchOpportunities(term, opportunitiesShowType);

        /// <summary>
        /// The web client method here is synchronous and returns void, so it runs and throws during
        /// this call. Because the override is async, that exception is stored in the returned task
        /// and reaches callers when they await it.
        /// </summary>
        public override async Task UpdateOpportunityRole(Opportunity opportunity, List<string> initialPrimaryKeyValues, OpportunityRole opportunityRole) => _webClient.UpdateOpportunityRole(opportunity, initialPrimaryKeyValues, opportunityRole);

        public override async Task<IList<Opportunity>> GetContactRelatedOpportunities(string contactId) => await _webClient.GetContactRelatedOpportunities(contactId);

        /// <summary>
        /// Holds the target URI and a logger of its own, both set in the constructor and read-only
        /// afterwards. Its methods share no other state.
        /// </summary>
        private class OpportunityWebClient
        {
            private const string ServiceUriStem = @"https://127.0.0.1";
            private string ServiceUri { get; }

            private IVelririxLogger Logger { get; }

            /// <summary>
            /// The port defaults to 3900 when the caller gives none, as the repository constructor
            /// does.
            /// </summary>
            public OpportunityWebClient(IVelririxLogFactory logFactory, int port = 3900)
            {
                Logger = logFactory.Create(this);
                // The URI is the stem, a colon and the port; for example, the default port gives
                // the stem followed by ":3900". It is used only in log and exception messages.
                ServiceUri = $"{ServiceUriStem}:{port}";
                Logger.Info("N-Tier Client Opportunity Web Client using request target = [" + ServiceUri + "]...");
            }

            public async Task<bool> Create<T>(T amo)
                where T : IModelObject
            {
                // A null, empty or whitespace record id is rejected before anything is logged.
                // Since the method is async, the InvalidOperationException surfaces when the
                // caller awaits the task, not at the call itself.
                if (string.IsNullOrWhiteSpace(amo.GetRecordId())) { throw new InvalidOperationException("RecordId is empty, and cannot be!"); }

                var msg = "[NotImplementedException] Sending Create(" + amo.GetRecordId() + ") request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);

            }

            public async Task<bool> Delete<T>(T amo)
                where T : IModelObject
            {
                // The same record id check as Create, so a blank id gives
                // InvalidOperationException rather than the NotImplementedException further down.
                if (string.IsNullOrWhiteSpace(amo.GetRecordId())) { throw new InvalidOperationException("RecordId is empty, and cannot be!"); }

                var msg = "[NotImplementedException] Sending Delete(" + amo.GetRecordId() + ") request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);

            }

            public async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = false, string sortClause = "", int limit = 100)
                where T : IModelObject
            {
                // Only a negative limit returns an empty list without logging. A limit of 0 passes
                // this check and goes on to the log and throw, unlike GetRecordsToSyncFullyLoaded.
                if (0 > limit) { return new List<T>(); }

                var msg = "[NotImplementedException] Sending GetAll(...) request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }

            public async Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true)
                where T : IModelObject
            {
                // Checks the id string directly because no model object is given. Whitespace-only
                // ids such as "  " are rejected the same as null.
                if (string.IsNullOrWhiteSpace(recordId)) { throw new InvalidOperationException("RecordId is empty, and cannot be!"); }

                var msg = "[NotImplementedException] Sending GetByRecordId() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }

            public async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited)
                where T : IModelObject
            {
                var msg = "[NotImplementedException] Sending GetLatestRecordInDb() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }

            public async Task<IList<T>> GetMultiple<T>(IList<string> items)
                where T : IModelObject
            {
                // A null or empty id list gives an empty result at once. A single-entry list such
                // as ["a"] goes on to the log and throw.
                if (null == items || !items.Any()) { return new List<T>(); }

                var msg = "[NotImplementedException] Sending GetMultiple() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }
            public async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit)
                where T : IModelObject
            {
                // Throws only when both filter inputs are empty. For example, whereClause "" with
                // bindVars ["x"] passes, and so does a non-blank whereClause with null bindVars.
                if (string.IsNullOrWhiteSpace(whereClause) && (bindVars == null || !bindVars.Any())) { throw new InvalidOperationException("parameters are all null or empty, and cannot be!"); }
                // This runs after the parameter check, so empty filters with limit -1 still throw
                // InvalidOperationException instead of returning an empty list.
                if (0 > limit) { return new List<T>(); }

                var msg = "[NotImplementedException] Sending GetRecentRecordsNonHidden() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }

            public async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit)
                where T : IModelObject
            {
                // Any limit below 1 returns an empty list, so 0 is filtered here as well as
                // negative values.
                if (1 > limit) { return new List<T>(); }

                var msg = "[NotImplementedException] Sending GetRecordsToSyncFullyLoaded() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }
            public async Task<SearchIndexDetails> GetSearchIndexDetails()
            {
                var msg = "[NotImplementedException] Sending GetSearchIndexDetails() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }

            /// <summary>
            /// No input check here. A null or empty list goes straight to the log and throw.
            /// </summary>
            public async Task<bool> MergeToDb<T>(IList<T> amo)
                where T : IModelObject
            {
                var msg = "[NotImplementedException] Sending Update() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }

            public async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars)
                where T : IModelObject
            {
                // All four inputs must be empty for the exception. A single non-blank term, such
                // as "acme" with everything else null, is enough to pass.
                if (string.IsNullOrWhiteSpace(term) && (subtypes == null || !subtypes.Any()) && string.IsNullOrWhiteSpace(whereClause) && (bindVars == null || !bindVars.Any())) { throw new InvalidOperationException("parameters are all null or empty, and cannot be!"); }

                var msg = "[NotImplementedException] Sending Search() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);

            }

            public async Task<bool> Update<T>(T amo)
                where T : IModelObject
            {
                // The same record id check as Create and Delete, run before the message is built.
                if (string.IsNullOrWhiteSpace(amo.GetRecordId())) { throw new InvalidOperationException("RecordId is empty, and cannot be!"); }

                var msg = "[NotImplementedException] Sending Update() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);

            }

            public async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
            {
                // Checks the keys for emptiness. A null or empty map ends the task successfully
                // without logging, which is the only path here that completes without an
                // exception.
                if (null == recordIdToLocalModifiedDateMap || !recordIdToLocalModifiedDateMap.Keys.Any()) { return; }

                var msg = "[NotImplementedException] Sending UpdateRecordsAsSynced() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }
            /// <summary>
            /// Takes no input check, so null or empty ids and role strings all reach the log and
            /// throw.
            /// </summary>
            public async Task<OpportunityRole> GetOpportunityRoleByEffectivePrimaryKey(string opportunityId, string contactId, string roleString)
            {
                var msg = "[NotImplementedException] Sending Search() request to " + ServiceUri;
                Logger.Info(msg);
                throw new NotImplementedException(msg);
            }
            public async Task<IEnumerable<Opportunity>> GetOpportunities(SharedConstants.OpportunitiesShowType opportunitiesShowType)
            {
                var msg = "[NotImplementedException] Sending Search() request to " + ServiceUri;
                Logger.Info(msg);
                throw new NotImplementedException(msg);
            }

            /// <summary>
            /// Takes no parameters and has no early return, so every call logs and throws.
            /// </summary>
            public async Task<JObject[]> GetSyncPendingItems()
            {
                var msg = "[NotImplementedException] Sending GetSearchIndexDetails() request to " + ServiceUri;
                Logger.Info(msg);
                throw new NotImplementedException(msg);
            }

            public async Task<IEnumerable<Opportunity>> ListAll()
            {
                var msg = "[NotImplementedException] Sending Search() request to " + ServiceUri;
                Logger.Info(msg);
                throw new NotImplementedException(msg);
            }
            /// <summary>
            /// The id list is not examined, so even a null or empty list reaches the log and throw.
            /// </summary>
            public async Task MarkPendingSyncsDone(IList<string> ids)
            {
                var msg = "[NotImplementedException] Sending GetSearchIndexDetails() request to " + ServiceUri;
                Logger.Info(msg);
                throw new NotImplementedException(msg);
            }
            public async Task<bool> MergeToDb(Opportunity opportunity)
            {
                var msg = "[NotImplementedException] Sending Update() request to " + ServiceUri;
                Logger.Info(msg);
                throw new NotImplementedException(msg);
            }
            /// <summary>
            /// This method is not async, so the exception is thrown during the call itself rather
            /// than stored in a task. The awaiting async override still turns it into a faulted
            /// task for its own caller.
            /// </summary>
            public Task<List<Opportunity>> SearchOpportunities(string term, SharedConstants.OpportunitiesShowType opportunitiesShowType)
            {
                var msg = "[NotImplementedException] Sending Search() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }
            /// <summary>
            /// Synchronous and returning void, so the exception is thrown straight into the calling
            /// override.
            /// </summary>
            public void UpdateOpportunityRole(Opportunity opportunity, List<string> initialPrimaryKeyValues, OpportunityRole opportunityRole)
            {
                var msg = "[NotImplementedException] Sending Search() request to " + ServiceUri;
                Logger.Info(msg);

                throw new NotImplementedException(msg);
            }
            /// <summary>
            /// No guard on contactId, so any value, including null, reaches the log and throw.
            /// </summary>
            public async Task<IList<Opportunity>> GetContactRelatedOpportunities(string contactId)
            {
                var msg = "[NotImplementedException] Sending Search() request to " + ServiceUri;
                Logger.Info(msg);
                throw new NotImplementedException(msg);
            }
        }
    }
}
