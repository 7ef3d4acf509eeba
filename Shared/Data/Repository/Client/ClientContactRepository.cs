/*
 * Provides a client-side contact repository that overrides each data operation of
 * ContactRepository and passes it, with its arguments unchanged, to a private nested web client
 * instead of the database context given to the base constructor. The nested client builds its
 * request target once, from a fixed HTTPS stem and a port, and keeps it with its own logger. Each
 * of its methods first checks its arguments: it throws InvalidOperationException for a missing
 * record id or wholly empty criteria, or returns an empty result for a negative limit or an empty
 * id list. Past those checks it logs a message naming the operation and the target, then throws
 * NotImplementedException carrying that message. No call order is required, and the only state
 * shared between calls is the target string and the logger.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorvoRo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Shared.Models.CoreModel;
using Shared.Models.Model;

namespace Shared.Data.Repository.Client
{
    /// <summary>
    /// Every override here awaits the matching ContactWebClient method and returns its result as
    /// is, so the argument checks and the empty-result cases all live in the nested class.
    /// </summary>
    public class ClientContactRepository : ContactRepository
    {
        /// <summary>
        /// Created once in the constructor and used by every override, so all calls on one
        /// repository go to the same target and log through the same logger.
        /// </summary>
        private readonly ContactWebClient _webClient;

        /// <summary>
        /// All five dependencies go straight to the base constructor, and csp stays null when the
        /// caller omits it. This class itself only uses logFactory, which it also hands to the
        /// nested client.
        /// </summary>
        public ClientContactRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null) :
            base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Info("N-Tier Contact (Client-Side) Repo Created");
            // The port is passed explicitly as 3900, which is the same as the nested constructor's
            // default, so changing either value alone leaves the target unchanged.
            _webClient = new ContactWebClient(logFactory, 3900);
        }

        /// <summary>
        /// Because the nested method is async, its InvalidOperationException for an empty record id
        /// and its NotImplementedException both come out through the awaited task, not at the
        /// moment of the call.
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
        /// The outer signature defaults findHidden to true, while the nested GetAll defaults it to
        /// false. This override always passes the value explicitly, so the caller's value, or true
        /// when omitted, is what reaches the nested client.
        /// </summary>
        public override async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100)
        {
            return await _webClient.GetAll<T>(whereClause, bindVars, findHidden, sortClause, limit);
        }

        public override async Task<IList<T>> GetAllLite<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100)
        {
            return await _webClient.GetAllLite<T>(whereClause, bindVars, findHidden, sortClause, limit);
        }
       
        public override async Task<T> GetLiteContactByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true)
        {
            return await _webClient.GetLiteContactByRecordId<T>(recordId, findHidden, skipMarkAsVisited);
        }

        /// <summary>
        /// Reuses the nested GetAll with findHidden fixed to false, so it shares that method's
        /// limit check: limit -1 returns an empty list, while limit 0 goes on past the check.
        /// </summary>
        public override async Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null, string sortClause = "", int limit = 100)
        {
            return await _webClient.GetAll<T>(whereClause, bindVars, false, sortClause, limit);
        }

        /// <summary>
        /// Arguments are forwarded as is; a blank recordId is rejected inside the nested method
        /// with InvalidOperationException.
        /// </summary>
        public override async Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true)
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

        public override async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100)
        {
            return await _webClient.GetRecentRecordsNonHidden<T>(whereClause, bindVars, limit);
        }

        /// <summary>
        /// The default limit here is 10, not the 100 used by the list queries, and the same default
        /// is repeated on the nested method.
        /// </summary>
        public override async Task<IList<string>> GetRecentRecordsIdNonHidden(int limit = 10)
        {
            return await _webClient.GetRecentRecordsIdNonHidden(limit);
        }

        public override async Task<IDictionary<string,long>> GetRecentRecordsIdTimeNonHidden(int limit = 10)
        {
            return await _webClient.GetRecentRecordsIdTimeNonHidden(limit);
        }

        public override async Task<IList<string>> GetFavoriteIds()
        {
            return await _webClient.GetFavoriteIds();
        }
        

        /// <summary>
        /// This overload and the next both forward to nested overloads that log the same text, so
        /// the log cannot tell a single-contact update from a batch update.
        /// </summary>
        public override async Task UpdateVisitedAt(AbstractContact ac, DateTime utcDateTime)
        {
            await _webClient.UpdateVisitedAt(ac, utcDateTime);
        }

        public override async Task UpdateVisitedAt(IDictionary<string, long> contactsVisitedAts)
        {
            await _webClient.UpdateVisitedAt(contactsVisitedAts);
        }

        /// <summary>
        /// Unlike the other limit checks, the nested method also treats 0 as empty: limit 0 or -5
        /// returns an empty list and 1 goes on.
        /// </summary>
        public override async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100)
        {
            return await _webClient.GetRecordsToSyncFullyLoaded<T>(limit);
        }

        public override async Task<SearchIndexDetails> GetSearchIndexDetails()
        {
            return await _webClient.GetSearchIndexDetails();
        }

        /// <summary>
        /// The list is forwarded with no check on null or emptiness, here or in the nested method.
        /// </summary>
        public override async Task<bool> MergeToDb<T>(IList<T> amo)
        {
            return await _webClient.MergeToDb(amo);
        }

        /// <summary>
        /// Search criteria are checked only in the nested method, which rejects the call when all
        /// four inputs are empty.
        /// </summary>
        public override async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars)
        {
            return await _webClient.Search<T>(term, subtypes, whereClause, bindVars);
        }

        public override async Task<bool> Update<T>(T amo)
        {
            return await _webClient.Update(amo);
        }

        /// <summary>
        /// A null or empty map completes without error in the nested method, so a caller with
        /// nothing to mark can call this without checking first.
        /// </summary>
        public override async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
        {
            await _webClient.UpdateRecordsAsSynced(recordIdToLocalModifiedDateMap);
        }

        /// <summary>
        /// A null or empty id list yields an empty list in the nested method before anything is
        /// logged.
        /// </summary>
        public override async Task<IList<string>> DeleteUnusedMergedContacts(IList<string> recordIds)
        {
            return await _webClient.DeleteUnusedMergedContacts(recordIds);
        }

        /// <summary>
        /// The nested GetContactMap is not async and throws as soon as it is called, but because
        /// this override is async the exception still reaches the caller through the returned task.
        /// </summary>
        public override async Task<Dictionary<string, string>> GetContactMap()
        {
            return await _webClient.GetContactMap();
        }

        public override async Task<IList<T>> GetContactsBySourceIdNonHidden<T>(int sourceId)
        {
            return await _webClient.GetContactsBySourceIdNonHidden<T>(sourceId);
        }

        public override async Task<IList<T>> GetContactsByEmail<T>(string email)
        {
            return await _webClient.GetContactsByEmail<T>(email);
        }

        public override async Task<IList<T>> GetMergedContactsByTypes<T>(IList<string> contactTypes, bool withEmails)
        {
            return await _webClient.GetMergedContactsByTypes<T>(contactTypes, withEmails);
        }

        public override async Task<IList<T>> GetMergedFavoriteContacts<T>()
        {
            return await _webClient.GetMergedFavoriteContacts<T>();
        }

        public override async Task<IList<T>> GetMergedContactsByCompanyRecordId<T>(string companyId)
        {
            return await _webClient.GetMergedContactsByCompanyRecordId<T>(companyId);
        }

        public override async Task<IList<T>> GetOriginalContactsFullyLoaded<T>(string mergedContactId, bool findHidden)
        {
            return await _webClient.GetOriginalContactsFullyLoaded<T>(mergedContactId, findHidden);
        }

        /// <summary>
        /// Not async and does not reach the web client, so NotImplementedException is thrown as
        /// soon as it is called, before any task exists for a caller to await.
        /// </summary>
        public override Task<string> GetMergedContactId(string contactId)
        {
            throw new NotImplementedException();
        }

        public override async Task<JObject[]> GetSyncPendingItems()
        {
            return await _webClient.GetSyncPendingItems();
        }

        public override async Task MarkPendingSyncsDone(IList<string> ids)
        {
            await _webClient.MarkPendingSyncsDone(ids);
        }

        public override async Task UpdateFavorite<T>(T contact, bool isFavorite)
        {
            await _webClient.UpdateFavorite(contact, isFavorite);
        }

        public override async Task MakeFavorite(IList<string> contactIds)
        {
            await _webClient.MakeFavorite(contactIds);
        }

        public override async Task<bool> UpdateMergedContactRecordId(string recordId, string newMergedContactRecordId)
        {
            return await _webClient.UpdateMergedContactRecordId(recordId, newMergedContactRecordId);
        }

        public override async Task<IList<T>> GetAccountRelatedContacts<T>(string accountId)
        {
            return await _webClient.GetAccountRelatedContacts<T>(accountId);
        }

        public override async Task<IList<T>> GetAccountRelatedLiteContacts<T>(string accountId)
        {
            return await _webClient.GetAccountRelatedLiteContacts<T>(accountId);
        }

        /// <summary>
        /// Like GetMergedContactId, this throws synchronously at call time and never reaches the
        /// nested client.
        /// </summary>
        public override Task Replicate(int count, string suffix, string contactType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The nested method narrows T to types that are both AbstractModelObject and IContact, and
        /// it rejects an item whose record id is blank.
        /// </summary>
        public override async Task<bool> InsertNewItem<T>(T item)
        {
            return await _webClient.InsertNewItem<T>(item);
        }
        #region local webclient

        /// <summary>
        /// Holds the request target and a logger. Its async methods wrap every exception, both from
        /// argument checks and from the final throw, in the returned task.
        /// </summary>
        private class ContactWebClient
        {
            /// <summary>
            /// Only the scheme and host are held here; the port is appended in the constructor.
            /// </summary>
            const string ServiceUriStem = "https://127.0.0.1";
            /// <summary>
            /// Computed once in the constructor and only read afterwards; every log message that
            /// names a target uses this value.
            /// </summary>
            private string ServiceUri { get; }

            /// <summary>
            /// Created per instance from the factory passed in, with this instance given to the
            /// Create call.
            /// </summary>
            private IVelririxLogger Logger { get; }
            /// <summary>
            /// The port is not range-checked, so any int, including zero or a negative number, is
            /// formatted into the target string.
            /// </summary>
            public ContactWebClient(IVelririxLogFactory logFactory, int port = 3900)
            {
                Logger = logFactory.Create<ContactWebClient>(this);

                // Joins the stem and the port with a colon; with the default port the result is
                // the stem followed by ":3900".
                ServiceUri = string.Format("{0}:{1}", ServiceUriStem, port);
                Logger.Info("N-Tier Client Contact Web Client using request target = [" + ServiceUri + "]...");
            }

            /// <summary>
            /// The check reads the record id through GetRecordId, so a null or whitespace id is
            /// rejected before anything is logged or sent.
            /// </summary>
            public async Task<bool> Create<T>(T amo) where T: IModelObject 
            {
                if (string.IsNullOrWhiteSpace(amo.GetRecordId()))
                {
                    throw new InvalidOperationException("RecordId is empty, and cannot be!");
                }

                // The record id is included in the message, so the log line and the thrown
                // exception both identify which object was involved.
                var info = "[NotImplementedException] Sending Create("+amo.GetRecordId()+") request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }
           
            public async Task<bool> Delete<T>(T amo) where T : IModelObject
            {
                if (string.IsNullOrWhiteSpace(amo.GetRecordId()))
                {
                    throw new InvalidOperationException("RecordId is empty, and cannot be!");
                }

                var info = "[NotImplementedException] Sending Delete(" + amo.GetRecordId() + ") request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Only a negative limit short-circuits: -1 returns a new empty list without logging,
            /// while 0 and any positive value reach the log and throw. The where, bind and sort
            /// arguments are not checked.
            /// </summary>
            public async Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = false,
                string sortClause = "", int limit = 100) where T : IModelObject
            {
                if (0 > limit)
                {
                    return new List<T>();
                }

                var info = "[NotImplementedException] Sending GetAll(...) request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Has no argument checks at all, so even a negative limit reaches the log and throw,
            /// unlike GetAll.
            /// </summary>
            public async Task<IList<T>> GetAllLite<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = false,
                string sortClause = "", int limit = 100) where T : IContactLite
            {

                var info = "[NotImplementedException] Sending GetAllLite(...) request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);

            }

            /// <summary>
            /// Throws without logging, so unlike most methods here it leaves no log entry.
            /// </summary>
            public async Task<T> GetLiteContactByRecordId<T>(string recordId, bool findHidden, bool skipMarkAsVisited) where T : IContactLite
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// Only recordId is checked; findHidden and skipMarkAsVisited are not used before the
            /// throw.
            /// </summary>
            public async Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) where T : IModelObject
            {
                if (string.IsNullOrWhiteSpace(recordId))
                {
                    throw new InvalidOperationException("RecordId is empty, and cannot be!");
                }
                var info = "[NotImplementedException] Sending GetByRecordId() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            public async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) where T : IModelObject
            {
                var info = "[NotImplementedException] Sending GetLatestRecordInDb() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// A null list and an empty list both return a new empty list without logging, so
            /// callers get an empty result instead of an exception for nothing to fetch.
            /// </summary>
            public async Task<IList<T>> GetMultiple<T>(IList<string> recordList) where T : IModelObject
            {
                if (recordList == null || !recordList.Any())
                {
                    return new List<T>();
                }

                var info = "[NotImplementedException] Sending GetMultiple() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// The clause and bind variables are checked before the limit, so blank criteria with
            /// limit -1 still throw InvalidOperationException instead of returning an empty list.
            /// </summary>
            public async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit) where T : IModelObject
            {
                // Rejects only when both are empty: a blank clause with one bind variable, or a
                // clause with no bind variables, passes this check.
                if (string.IsNullOrWhiteSpace(whereClause))
                {
                    if (bindVars == null || !bindVars.Any())
                    {
                        throw new InvalidOperationException("parameters are all null or empty, and cannot be!");
                    }
                }

                // Zero passes this check; only a negative limit returns an empty list.
                if (0 > limit)
                {
                    return new List<T>();
                }

                var info = "[NotImplementedException] Sending GetRecentRecordsNonHidden() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Same negative-only limit rule as GetAll, with an empty string list as the result for
            /// limit -1.
            /// </summary>
            public async Task<IList<string>> GetRecentRecordsIdNonHidden(int limit = 10)
            {
                if (0 > limit)
                {
                    return new List<string>();
                }

                var info = "[NotImplementedException] Sending GetRecentRecordsIdNonHidden() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Returns a new empty dictionary for a negative limit, so callers can enumerate it
            /// without a null check.
            /// </summary>
            public async Task<IDictionary<string, long>> GetRecentRecordsIdTimeNonHidden(int limit = 10)
            {
                if (0 > limit)
                {
                    return new Dictionary<string, long>();
                }

                var info = "[NotImplementedException] Sending GetRecentRecordsIdTimeNonHidden() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }


            public async Task UpdateVisitedAt(AbstractContact ac, DateTime utcDateTime)
            {
                var info = "[NotImplementedException] Sending UpdateVisitedAt() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            public async Task UpdateVisitedAt(IDictionary<string, long> contactsVisitedAt)
            {
                var info = "[NotImplementedException] Sending UpdateVisitedAt() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            public async Task<IList<string>> GetFavoriteIds()
            {
                var info = "[NotImplementedException] Sending GetFavoriteIds() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Stricter than the other limit checks: anything below 1, including 0, returns an
            /// empty list.
            /// </summary>
            public async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit) where T : IModelObject
            {
                if (1 > limit)
                {
                    return new List<T>();
                }

                var info = "[NotImplementedException] Sending GetRecordsToSyncFullyLoaded() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            public async Task<SearchIndexDetails> GetSearchIndexDetails()
            {
                var info = "[NotImplementedException] Sending GetSearchIndexDetails() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// No check on the list, so null or empty input goes straight to the log and throw.
            /// </summary>
            public async Task<bool> MergeToDb<T>(IList<T> amo) where T : IModelObject
            {
                var info = "[NotImplementedException] Sending Update() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Accepts a call as long as any one of the four inputs carries something, for example
            /// a non-blank term with all else null.
            /// </summary>
            public async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) where T : IModelObject
            {
                // Each collection counts as empty when null or when Any() is false, and each
                // string when null or whitespace; all four must be empty to throw.
                if (string.IsNullOrWhiteSpace(term) && (subtypes == null || !subtypes.Any()) && string.IsNullOrWhiteSpace(whereClause) && (bindVars == null || !bindVars.Any()))
                {
                    throw new InvalidOperationException("parameters are all null or empty, and cannot be!");
                }

                var info = "[NotImplementedException] Sending Search() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            public async Task<bool> Update<T>(T amo) where T : IModelObject
            {
                if (string.IsNullOrWhiteSpace(amo.GetRecordId()))
                {
                    throw new InvalidOperationException("RecordId is empty, and cannot be!");
                }

                var info = "[NotImplementedException] Sending Update() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Returns a completed task for a null or keyless map, so only a non-empty map reaches
            /// the log and throw.
            /// </summary>
            public async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
            {
                if (recordIdToLocalModifiedDateMap == null || !recordIdToLocalModifiedDateMap.Keys.Any())
                {
                    return;
                }

                var info = "[NotImplementedException] Sending UpdateRecordsAsSynced() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Null or empty input returns a new empty list, matching the empty-input handling of
            /// GetMultiple.
            /// </summary>
            public async Task<IList<string>> DeleteUnusedMergedContacts(IList<string> recordIds)
            {
                if (recordIds == null || !recordIds.Any())
                {
                    return new List<string>();
                }

                var info = "[NotImplementedException] Sending GetMergedContactsByTypes() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Not async, so the exception is thrown directly from the call instead of being stored
            /// in a returned task.
            /// </summary>
            public Task<Dictionary<string, string>> GetContactMap()
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Rejects any sourceId below 1: 0 and -3 throw, and 1 passes to the log and throw.
            /// </summary>
            public async Task<IList<T>> GetContactsBySourceIdNonHidden<T>(int sourceId) where T : IModelObject
            {
                if (1 > sourceId)
                {
                    throw new InvalidOperationException("sourceId is zero or negative, and cannot be!");
                }

                var info = "[NotImplementedException] Sending GetContactsBySourceIdNonHidden() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// A null, empty or whitespace email throws InvalidOperationException before anything
            /// is logged.
            /// </summary>
            public async Task<IList<T>> GetContactsByEmail<T>(string email) where T : IModelObject
            {
                if (string.IsNullOrWhiteSpace(email))
                {
                    throw new InvalidOperationException("RecordId is empty, and cannot be!");
                }

                var info = "[NotImplementedException] Sending GetContactByEmail() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// withEmails is not checked; only a null or empty type list is rejected.
            /// </summary>
            public async Task<IList<T>> GetMergedContactsByTypes<T>(IList<string> contactTypes, bool withEmails) where T : IModelObject
            {
                if (contactTypes == null || !contactTypes.Any())
                {
                    throw new InvalidOperationException("contact is null or RecordId is empty, and cannot be!");
                }

                var info = "[NotImplementedException] Sending GetMergedContactsByTypes() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            public async Task<IList<T>> GetMergedFavoriteContacts<T>() where T : IModelObject
            {
                var info = "[NotImplementedException] Sending GetMergedFavoriteContacts() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Only a null or whitespace companyId is rejected; any other string passes to the log
            /// and throw.
            /// </summary>
            public async Task<IList<T>> GetMergedContactsByCompanyRecordId<T>(string companyId) where T : IModelObject
            {
                if (string.IsNullOrWhiteSpace(companyId))
                {
                    throw new InvalidOperationException("companyId is empty, and cannot be!");
                }

                var info = "[NotImplementedException] Sending GetMergedContactsByCompanyRecordId() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// findHidden is not checked; only the merged contact id must be non-blank.
            /// </summary>
            public async Task<IList<T>> GetOriginalContactsFullyLoaded<T>(string mergedContactId, bool findHidden) where T : IModelObject
            {
                if (string.IsNullOrWhiteSpace(mergedContactId))
                {
                    throw new InvalidOperationException("mergedContactId is empty, and cannot be!");
                }

                var info = "[NotImplementedException] Sending GetOriginalContactsFullyLoaded() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Has no arguments to check, and its message leaves out the target, unlike the methods
            /// that name ServiceUri.
            /// </summary>
            public async Task<JObject[]> GetSyncPendingItems()
            {
                var info = "[NotImplementedException] GetSyncPendingItems()";
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            public async Task MarkPendingSyncsDone(IList<string> ids)
            {
                var info = "[NotImplementedException] MarkPendingSyncsDone()";
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// The only method that uses a null-conditional on its argument, so a null contact ends
            /// up in the same InvalidOperationException as a blank record id.
            /// </summary>
            public async Task UpdateFavorite<T>(T contact, bool isFavorite) where T : IModelObject
            {
                // When contact is null, contact?.GetRecordId() gives null, which
                // IsNullOrWhiteSpace treats as blank.
                if (string.IsNullOrWhiteSpace(contact?.GetRecordId()))
                {
                    throw new InvalidOperationException("contact is null or RecordId is empty, and cannot be!");
                }

                // contact is known to be non-null here because the check above threw otherwise, so
                // calling GetRecordId again is safe from a null reference.
                var info = string.Format("[NotImplementedException] Sending UpdateFavorite({0}, {1}) request to {2}", contact.GetRecordId(), isFavorite, ServiceUri);
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Only null and a zero count are rejected; the individual ids in the list are not
            /// checked.
            /// </summary>
            public async Task MakeFavorite(IList<string> contactIds)
            {
                // Uses Count instead of Any(), so an empty list throws here rather than returning
                // an empty result as GetMultiple does.
                if (contactIds == null || contactIds.Count == 0)
                {
                    throw new InvalidOperationException("contactId is null or empty, and cannot be!");
                }

                // The list object itself is formatted, so the message shows what its ToString
                // gives, not the ids it holds.
                var info = string.Format("[NotImplementedException] Sending MakeFavorite({0},  request to {1})", contactIds, ServiceUri);
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Both ids are checked in turn, recordId first, so a call where both are blank reports
            /// only recordId.
            /// </summary>
            public async Task<bool> UpdateMergedContactRecordId(string recordId, string newMergedContactRecordId)
            {
                if (string.IsNullOrWhiteSpace(recordId))
                {
                    throw new InvalidOperationException("recordId is empty, and cannot be!");
                }
                // Reached only when recordId is non-blank; a blank new merged id is reported
                // separately.
                if (string.IsNullOrWhiteSpace(newMergedContactRecordId))
                {
                    throw new InvalidOperationException("newMergedContactRecordId is empty, and cannot be!");
                }

                var info = "[NotImplementedException] Sending UpdateMergedContactRecordId() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// The log message here does not name the operation, only the target, so it reads the
            /// same as the one in GetAccountRelatedLiteContacts.
            /// </summary>
            public async Task<IList<T>> GetAccountRelatedContacts<T>(string accountId) where T : IModelObject
            {
                if (string.IsNullOrWhiteSpace(accountId))
                {
                    throw new InvalidOperationException("accountId is null or empty, and cannot be!");
                }

                var info = "[NotImplementedException]  request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// Same check and message as GetAccountRelatedContacts; the only difference is that T
            /// must implement IContactLite.
            /// </summary>
            public async Task<IList<T>> GetAccountRelatedLiteContacts<T>(string accountId) where T : IContactLite
            {
                if (string.IsNullOrWhiteSpace(accountId))
                {
                    throw new InvalidOperationException("accountId is null or empty, and cannot be!");
                }

                var info = "[NotImplementedException]  request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }

            /// <summary>
            /// item.GetRecordId() is called without a null check, so a null item does not get the
            /// InvalidOperationException path that UpdateFavorite gives.
            /// </summary>
            public async Task<bool> InsertNewItem<T>(T item) where T : AbstractModelObject, IContact
            {
                if (string.IsNullOrWhiteSpace(item.GetRecordId()))
                {
                    throw new InvalidOperationException("RecordId is empty, and cannot be!");
                }

                var info = "[NotImplementedException] Sending InsertNewItem() request to " + ServiceUri;
                Logger.Info(info);
                throw new NotImplementedException(info);
            }
        }
        #endregion
    }
}
