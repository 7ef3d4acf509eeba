/*
 * Gives a client-side repository for user records that answers through a nested web client instead
 * of the database context handed to the base class. Each override awaits one matching call on that
 * client, except GetAllNonHidden, which routes through this class's own GetAll, and three methods
 * that throw NotImplementedException on their own. The web client checks arguments first: some
 * empty or out-of-range inputs give an empty result or return silently, and some throw
 * InvalidOperationException. Other calls log the request they would send and throw
 * NotImplementedException. Because the methods are async, callers see these exceptions only when
 * they await the returned task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Data.Repository.Client;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using NorvoRo;

namespace Shared.Data.Repository.Client {
    /// <summary>
    /// Keeps the base repository's constructor inputs and logger, but swaps each read, write and
    /// sync call for the nested web client below.
    /// </summary>
    public class ClientSalesforceUserRepository : SalesforceUserRepository
    {
        /// <summary>
        /// Made once in the constructor and shared by every forwarding method, so all calls go to
        /// the same service target.
        /// </summary>
        private readonly SalesforceUserWebClient _webClient;

        /// <summary>
        /// The optional client service provider defaults to null and is passed to the base
        /// unchanged; only the log factory is also handed to the web client.
        /// </summary>
        public ClientSalesforceUserRepository(Func<IContentDbContext> dbContextGenerator,
                                              IMetadataProvider metadataProvider,
                                              ISourcesProvider  sourcesProvider,
                                              IVelririxLogFactory   logFactory,
                                              IClientServiceProvider csp = null) :

            base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp) {
            Logger.Info("N-Tier Salesforce User (Client-Side) Repo Created");
            // Uses the web client's default port, so the target is fixed here and can't be set by
            // callers of this constructor.
            _webClient = new SalesforceUserWebClient(logFactory);
        }

        public override async Task<bool> Create<T>(T amo) {
            return await _webClient.Create(amo);
        }

        public override async Task<bool> Delete<T>(T amo) {
            return await _webClient.Delete(amo);
        }

        /// <summary>
        /// Defaults to findHidden = true here, while the web client's own default is false; the
        /// value is always passed on explicitly, so this default wins.
        /// </summary>
        public override async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100) {
            return await _webClient.GetAll<T>(whereClause, bindVars, findHidden, sortClause, limit);
        }

        /// <summary>
        /// Calls the virtual GetAll with findHidden forced to false, so it reaches the web client
        /// through the override above rather than the base query.
        /// </summary>
        public override async Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null, string sortClause = "", int limit = 100) {
            return await GetAll<T>(whereClause, bindVars, false, sortClause, limit);
        }

        /// <summary>
        /// findHidden and skipMarkAsVisited pass straight through; an empty or whitespace id is
        /// rejected inside the web client.
        /// </summary>
        public override async Task<T> GetByRecordId<T>(string id, bool findHidden = false, bool skipMarkAsVisited = true) {
            return await _webClient.GetByRecordId<T>(id, findHidden, skipMarkAsVisited);
        }

        public override async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) {
            return await _webClient.GetLatestRecordInDb<T>(skipMarkAsVisited);
        }

        /// <summary>
        /// A null or empty id list comes back as an empty list without any request being logged.
        /// </summary>
        public override async Task<IList<T>> GetMultiple<T>(IList<string> recordList) {
            return await _webClient.GetMultiple<T>(recordList);
        }

        public override async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100) {
            return await _webClient.GetRecentRecordsNonHidden<T>(whereClause, bindVars, limit);
        }

        /// <summary>
        /// A limit below 1 gives an empty list, which is stricter than GetAll, where only negative
        /// limits do.
        /// </summary>
        public override async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100) {
            return await _webClient.GetRecordsToSyncFullyLoaded<T>(limit);
        }

        public override async Task<bool> MergeToDb<T>(IList<T> amo) {
            return await _webClient.MergeToDb(amo);
        }

        public override async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) {
            return await _webClient.Search<T>(term, subtypes, whereClause, bindVars);
        }

        /// <summary>
        /// SearchByFirstNameLastName, GetRecordsCount and GetProfileName throw
        /// NotImplementedException directly and never reach the web client.
        /// </summary>
        public override async Task<List<T>> SearchByFirstNameLastName<T>(string searchTerm, int maxResults = 20) {
            throw new NotImplementedException();
        }

        public override Task<int> GetRecordsCount() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A null or empty map returns quietly, so a sync pass with nothing to mark finishes
        /// without error.
        /// </summary>
        public override async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap) {
            await _webClient.UpdateRecordsAsSynced(recordIdToLocalModifiedDateMap);
        }

        public override async Task<SearchIndexDetails> GetSearchIndexDetails() {
            return await _webClient.GetSearchIndexDetails();
        }

        public override async Task<bool> Update<T>(T modelObject) {
            return await _webClient.Update(modelObject);
        }

        public override async Task<SalesforceUser> GetCurrentUser() {
            return await _webClient.GetCurrentUser();
        }

        public override async Task<IList<Email>> GetEmailsByRecordId(string id) {
            return await _webClient.GetEmailsByRecordId(id);
        }

        public override async Task<IList<SalesforceUserField>> GetFieldsByRecordId(string id) {
            return await _webClient.GetFieldsByRecordId(id);
        }

        public override async Task<IList<Phone>> GetPhonesByRecordId(string id) {
            return await _webClient.GetPhonesByRecordId(id);
        }

        public override async Task<IList<SalesforceUser>> SearchUsers(string term) {
            return await _webClient.SearchUsers(term);
        }

        public override Task<string> GetProfileName(string profileId) {
            throw new NotImplementedException();
        }

        #region SalesforceUserWebClient

        /// <summary>
        /// Each method validates its arguments, then logs the request it would send to ServiceUri.
        /// Methods without await run synchronously, so any exception is stored in the returned
        /// task.
        /// </summary>
        private class SalesforceUserWebClient {
            /// <summary>
            /// Host stem only; the constructor adds the port to it to form the full target.
            /// </summary>
            private const string ServiceUriStem = "https://127.0.0.1";
            /// <summary>
            /// Set once in the constructor and used only in log and exception messages.
            /// </summary>
            private string ServiceUri { get; }
            private IVelririxLogger Logger { get; }

            /// <summary>
            /// With the default port 3900, ServiceUri becomes the stem followed by ":3900".
            /// </summary>
            public SalesforceUserWebClient(IVelririxLogFactory logFactory, int port = 3900) {
                Logger = logFactory.Create(this);
                // Formats stem and port as "stem:port"; no trailing slash or path is added.
                ServiceUri = string.Format("{0}:{1}", ServiceUriStem, port);
                Logger.Info("N-Tier Client Contact Web Client using request target = [" + ServiceUri + "]...");
            }

            /// <summary>
            /// The record id must be non-blank before anything is logged, so a record without an id
            /// fails with InvalidOperationException instead of NotImplementedException.
            /// </summary>
            public async Task<bool> Create<T>(T amo) where T : IModelObject {
                try {
                    if (string.IsNullOrWhiteSpace(amo.GetRecordId()))
                        throw new InvalidOperationException("RecordId is empty, and cannot be!");

                    var emsg = "[NotImplementedException] Sending Create(" + amo.GetRecordId() + ") request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            public async Task<bool> Delete<T>(T amo) where T : IModelObject {
                try {
                    if (string.IsNullOrWhiteSpace(amo.GetRecordId()))
                        throw new InvalidOperationException("RecordId is empty, and cannot be!");

                    var emsg = "[NotImplementedException] Sending Delete(" + amo.GetRecordId() + ") request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            /// <summary>
            /// bindVars, findHidden and sortClause are not read here; only limit decides the early
            /// return.
            /// </summary>
            public async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = false, string sortClause = "", int limit = 100) where T : IModelObject {
                // Only a negative limit returns early: limit = -1 gives an empty list, while limit
                // = 0 goes on to log and throw.
                if (0 > limit)
                    return new List<T>();

                var emsg = "[NotImplementedException] Sending GetAll(...) request to " + ServiceUri;
                Logger.Info(emsg);
                throw new NotImplementedException(emsg);
            }

            /// <summary>
            /// A blank recordId fails with InvalidOperationException before the request is logged,
            /// the same check that Create, Delete and Update make on the record's id.
            /// </summary>
            public async Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) where T : IModelObject {
                try {
                    if (string.IsNullOrWhiteSpace(recordId))
                        throw new InvalidOperationException("RecordId is empty, and cannot be!");

                    var emsg = "[NotImplementedException] Sending GetByRecordId() request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            public async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) where T : IModelObject {
                try {
                    var emsg = "[NotImplementedException] Sending GetLatestRecordInDb() request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            /// <summary>
            /// Null and empty lists are treated alike, so callers can pass either without a null
            /// check.
            /// </summary>
            public async Task<IList<T>> GetMultiple<T>(IList<string> recordList) where T : IModelObject {
                if (recordList == null || !recordList.Any())
                    return new List<T>();

                var emsg = "[NotImplementedException] Sending GetMultiple() request to " + ServiceUri;
                Logger.Info(emsg);
                throw new NotImplementedException(emsg);
            }

            public async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit) where T : IModelObject {
                // The nested ifs throw only when both inputs are empty: a blank whereClause with
                // at least one bind variable passes, and so does a non-blank whereClause with no
                // bind variables.
                if (string.IsNullOrWhiteSpace(whereClause))
                    if (bindVars == null || !bindVars.Any())
                        throw new InvalidOperationException("parameters are all null or empty, and cannot be!");

                // The parameter check runs before the limit check, so all-empty parameters throw
                // even when limit is negative.
                if (0 > limit)
                    return new List<T>();

                var emsg = "[NotImplementedException] Sending GetRecentRecordsNonHidden() request to " + ServiceUri;
                Logger.Info(emsg);
                throw new NotImplementedException(emsg);
            }

            public async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit) where T : IModelObject {
                // Rejects limit 0 as well as negatives: limit = 0 returns an empty list here but
                // would reach the request step in GetAll.
                if (1 > limit)
                    return new List<T>();

                var emsg = "[NotImplementedException] Sending GetRecordsToSyncFullyLoaded() request to " + ServiceUri;
                Logger.Info(emsg);
                throw new NotImplementedException(emsg);
            }

            /// <summary>
            /// Has no argument check, so a null or empty list still reaches the log-and-throw step.
            /// </summary>
            public async Task<bool> MergeToDb<T>(IList<T> amo) where T : IModelObject {
                try {
                    var emsg = "[NotImplementedException] Sending Update() request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            public async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) where T : IModelObject {
                // Throws only when all four inputs are empty; any single non-empty one (for
                // example, only a subtype list) lets the call go on.
                if (string.IsNullOrWhiteSpace(term))
                    if (subtypes == null || !subtypes.Any()) 
                        if (string.IsNullOrWhiteSpace(whereClause))
                            if (bindVars == null || !bindVars.Any())
                                throw new InvalidOperationException("parameters are all null or empty, and cannot be!");

                try {
                    var emsg = "[NotImplementedException] Sending Search() request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            public async Task<SearchIndexDetails> GetSearchIndexDetails() {
                try {
                    var emsg = "[NotImplementedException] Sending GetSearchIndexDetails() request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            /// <summary>
            /// Uses the same record id check as Create and Delete, so an update is never logged for
            /// a record without an id.
            /// </summary>
            public async Task<bool> Update<T>(T amo) where T : IModelObject {
                try {
                    if (string.IsNullOrWhiteSpace(amo.GetRecordId()))
                        throw new InvalidOperationException("RecordId is empty, and cannot be!");

                    var emsg = "[NotImplementedException] Sending Update() request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            public async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap) {
                // Checks Keys.Any() after the null check, so an empty dictionary returns quietly
                // and only a map with entries leads to the log-and-throw step.
                if (recordIdToLocalModifiedDateMap == null || !recordIdToLocalModifiedDateMap.Keys.Any())
                    return;

                var emsg = "[NotImplementedException] Sending UpdateRecordsAsSynced() request to " + ServiceUri;
                Logger.Info(emsg);
                throw new NotImplementedException(emsg);
            }

            /// <summary>
            /// Takes no arguments and does no validation; every call logs and throws.
            /// </summary>
            public async Task<SalesforceUser> GetCurrentUser() {
                try {
                    var emsg = "[NotImplementedException] Sending GetCurrentSalesforceUser() request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            /// <summary>
            /// The user id is put into the log message as given, so a null id shows up as an empty
            /// spot in the message.
            /// </summary>
            public async Task<IList<Email>> GetEmailsByRecordId(string userId) {
                try {
                    var emsg = "[NotImplementedException] Sending GetEmailsByRecordId(" + userId + ") request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            public async Task<IList<SalesforceUserField>> GetFieldsByRecordId(string id) {
                try {
                    var emsg = "[NotImplementedException] Sending GetFieldsByRecordId(" + id + ") request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            public async Task<IList<Phone>> GetPhonesByRecordId(string userId) {
                try {
                    var emsg = "[NotImplementedException] Sending GetPhonesByRecordId(" + userId + ") request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }

            /// <summary>
            /// The search term is not checked, unlike Search above; blank or null terms go straight
            /// to the log-and-throw step.
            /// </summary>
            public async Task<IList<SalesforceUser>> SearchUsers(string term) {
                try {
                    var emsg = "[NotImplementedException] Sending SearchSalesforceUsers(" + term + ") request to " + ServiceUri;
                    Logger.Info(emsg);
                    throw new NotImplementedException(emsg);
                }
                catch (Exception exc) {
                    throw exc;
                }
            }
        #endregion SalesforceUserWebClient
        }
    }
}
