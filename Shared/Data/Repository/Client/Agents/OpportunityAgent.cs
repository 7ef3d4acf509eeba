/*
 * Implements the opportunities repository contract as a client-side agent aimed at a service on
 * the local loopback host, with the target fixed at construction from a constant stem and a port.
 * Each method first applies its own argument guards, which either throw InvalidOperationException,
 * return an empty result, or only write a Debug line. Most then log an Info message naming the
 * operation, usually with the target, before raising an exception that carries the same text. The
 * only state the methods share is the logger, the target, an immutable list of child table names
 * and a stop flag set by StopAllTasks, and no method depends on another being called first.
 */
namespace Shared.Data.Repository.Client.Agents
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading.Tasks;
    using Constants;
    using Interfaces;
    using Models.CoreModel;
    using Models.Model;
    using Newtonsoft.Json.Linq;
    using Support;
    using Shared.Constants;

    public class OpportunityAgent : IOpportunitiesRepository
    {
        /// <summary>
        /// Marked volatile so a write from StopAllTasks on one thread is seen by reads on other
        /// threads without locking; nothing here sets it back to false, so a stop lasts for the
        /// life of the instance.
        /// </summary>
        protected volatile bool isStop;
        /// <summary>
        /// Names handed out by GetChildTableNames; held as an immutable list so the shared instance
        /// cannot be altered by callers and can be read from any thread.
        /// </summary>
        private ImmutableList<string> ChildTableNames =
            new List<string>
                {
                    "addresses",
                    "emails",
                    "fields",
                    "phones",
                    "relationships"
                }.ToImmutableList();

        private ImmutableDictionary<string, string> Columns { get; }
        private ImmutableDictionary<string, string> SearchFields { get; }

        /// <summary>
        /// Combined with the constructor's port to form ServiceUri; the stem has no trailing slash
        /// or path, so the result holds only the scheme, host and port.
        /// </summary>
        private const string ServiceUriStem = "https://127.0.0.1";
        /// <summary>
        /// Set once in the constructor and only read afterwards, when it is placed into the log and
        /// exception text of most operations.
        /// </summary>
        private string ServiceUri { get; }

        private IVelririxLogger Logger { get; }

        /// <summary>
        /// The port defaults to 3900 when not given; for example, port 5000 yields the stem
        /// followed by ":5000". The logger is created for this type with the instance as context,
        /// and the chosen target is then logged once so the configured endpoint shows at startup.
        /// </summary>
        public OpportunityAgent(IVelririxLogFactory logFactory, int port = 3900)
        {
            ServiceUri = $"{ServiceUriStem}:{port}";

            Logger = logFactory.Create<OpportunityAgent>(this);

            Logger.Info($"N-Tier Client Opportunities Agent using request target = [{ServiceUri}]...", ".ctor");
        }

        /// <summary>
        /// Only raises the flag and logs; it neither cancels nor waits for work already running, so
        /// anything that honours a stop must read isStop itself.
        /// </summary>
        public void StopAllTasks()
        {
            isStop = true;

            Logger.Info("Stop all db tasks", nameof(StopAllTasks));
        }
        //-----------------------------------------------------------------------------------------
        public async Task<bool> Create<T>(T amo) where T : IModelObject
        {
            // The guard runs before logging, so a blank id raises InvalidOperationException
            // without writing the Info line; because the method is async, that exception is stored
            // in the returned task and surfaces when the caller awaits it.
            if (string.IsNullOrWhiteSpace(amo.GetRecordId()))
                throw new InvalidOperationException("RecordId is empty, and cannot be!");

            string logMsg = $"[NotImplementedException] Sending {nameof(Create)}({amo.GetRecordId()}) request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.Create));

            throw new NotImplementedException(logMsg);
        }

        public async Task<bool> Delete<T>(T amo)
            where T : IModelObject
        {
            // Same id precondition as Create: null, empty or whitespace-only ids are rejected
            // before anything is logged.
            if (string.IsNullOrWhiteSpace(amo.GetRecordId()))
                throw new InvalidOperationException("RecordId is empty, and cannot be!");

            string logMsg = $"[NotImplementedException] Sending {nameof(Delete)}({amo.GetRecordId()}) request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.Delete));

            throw new NotImplementedException(logMsg);
        }
        //-----------------------------------------------------------------------------------------
        public async Task<IList<T>> GetAll<T>() where T : IModelObject
        {
            string logMsg = $"[NotImplementedException] Sending {nameof(GetAll)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.GetAll));

            throw new NotImplementedException(logMsg);
        }

        public async Task<IList<T>> GetAll<T>(string whereClause, IList<string> bindVars, bool findHidden, string sortClause, int limit)
            where T : IModelObject
        {
            // Only a negative limit short-circuits, to a fresh empty List<T> the caller may
            // modify; zero passes through, unlike GetRecordsToSyncFullyLoaded, where zero also
            // gives an empty list.
            if (0 > limit)
                return new List<T>();

            string logMsg = $"[NotImplementedException] Sending {nameof(GetAll)}(...) request to {ServiceUri}";

            Logger.Info(logMsg, nameof(GetAll));

            throw new NotImplementedException(logMsg);
        }

        public async Task<IList<T>> GetAllNonHidden<T>(string whereClause, IList<string> bindVars, string sortClause, int limit)
            where T : IModelObject
        {
            // Rejects the call only when all three inputs are blank; one non-empty input is
            // enough, so an empty whereClause with null bindVars and sortClause "name" passes.
            // This check comes before the limit test, so an all-blank call with limit -1 still
            // throws instead of returning empty.
            if (string.IsNullOrWhiteSpace(whereClause)
                && (null == bindVars || !bindVars.Any())
                && string.IsNullOrWhiteSpace(sortClause)
            )
                throw new InvalidOperationException("parameters are all null or empty, and cannot be!");

            if (0 > limit)
                return new List<T>();

            string logMsg = $"[NotImplementedException] Sending {nameof(GetAllNonHidden)}(...) request to {ServiceUri}";

            Logger.Info(logMsg, nameof(GetAllNonHidden));

            throw new NotImplementedException(logMsg);
        }
        //-----------------------------------------------------------------------------------------
        public async Task<T> GetByRecordId<T>(string recordId)
            where T : IModelObject
        {
            // Whitespace-only ids count as empty, so "  " is rejected the same as null.
            if (string.IsNullOrWhiteSpace(recordId))
                throw new InvalidOperationException("RecordId is empty, and cannot be!");

            string logMsg = $"[NotImplementedException] Sending {nameof(GetByRecordId)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.GetByRecordId));

            throw new NotImplementedException(logMsg);
        }

        public async Task<T> GetByRecordId<T>(string recordId, bool findHidden, bool skipMarkAsVisited)
            where T : IModelObject
        {
            // Same guard as the one-argument overload; findHidden and skipMarkAsVisited play no
            // part in validation.
            if (string.IsNullOrWhiteSpace(recordId))
                throw new InvalidOperationException("RecordId is empty, and cannot be!");

            string logMsg = $"[NotImplementedException] Sending {nameof(GetByRecordId)}(...) request to {ServiceUri}";

            Logger.Info(logMsg, nameof(GetByRecordId));

            throw new NotImplementedException(logMsg);
        }

        public async Task<ImmutableList<string>> GetChildTableNames()
        {
            // Task.Run returns the same immutable instance from a pool thread; awaiting it yields
            // the field itself rather than a copy, which is harmless since it cannot change.
            return await Task.Run(() => { return ChildTableNames; });
        }

        public async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited)
            where T : IModelObject
        {
            string logMsg = $"[NotImplementedException] Sending {nameof(GetLatestRecordInDb)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.GetLatestRecordInDb));

            throw new NotImplementedException(logMsg);
        }

        public async Task<IList<T>> GetMultiple<T>(IList<string> recordList)
            where T : IModelObject
        {
            // A null or empty id list returns an empty result at once, without logging.
            if (null == recordList || !recordList.Any())
                return new List<T>();

            string logMsg = $"[NotImplementedException] Sending {nameof(GetMultiple)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.GetMultiple));

            throw new NotImplementedException(logMsg);
        }

        public async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit)
            where T : IModelObject
        {
            // Needs either a non-blank where clause or at least one bind variable; after that, a
            // negative limit returns an empty list while zero continues.
            if (string.IsNullOrWhiteSpace(whereClause)
                && (null == bindVars || !bindVars.Any())
            )
                throw new InvalidOperationException("parameters are all null or empty, and cannot be!");

            if (0 > limit)
                return new List<T>();

            string logMsg = $"[NotImplementedException] Sending {nameof(GetRecentRecordsNonHidden)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.GetRecentRecordsNonHidden));

            throw new NotImplementedException(logMsg);
        }

        public async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit)
            where T : IModelObject
        {
            // Uses 1 > limit, so both 0 and negatives give an empty list; 1 is the smallest limit
            // that proceeds.
            if (1 > limit)
                return new List<T>();

            string logMsg = $"[NotImplementedException] Sending {nameof(GetRecordsToSyncFullyLoaded)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(GetRecordsToSyncFullyLoaded));

            throw new NotImplementedException(logMsg);
        }

        public async Task<SearchIndexDetails> GetSearchIndexDetails()
        {
            string logMsg = $"[NotImplementedException] Sending {nameof(GetSearchIndexDetails)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.GetSearchIndexDetails));

            throw new NotImplementedException(logMsg);
        }
        //-----------------------------------------------------------------------------------------
        public async Task<bool> MergeToDb<T>(IList<T> amo) where T : IModelObject
        {
            string logMsg = $"[NotImplementedException] Sending {nameof(MergeToDb)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(MergeToDb));

            throw new NotImplementedException(logMsg);
        }
        //-----------------------------------------------------------------------------------------
        public async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars)
            where T : IModelObject
        {
            // All four inputs must be blank for rejection; a term alone, or bind variables with no
            // where clause, is accepted.
            if (string.IsNullOrWhiteSpace(term)
                && (null == subtypes || !subtypes.Any())
                && string.IsNullOrWhiteSpace(whereClause)
                && (null == bindVars || !bindVars.Any())
            )
                throw new InvalidOperationException("parameters are all null or empty, and cannot be!");

            string logMsg = $"[NotImplementedException] Sending {nameof(Search)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(Search));

            throw new NotImplementedException(logMsg);
        }
        //-----------------------------------------------------------------------------------------
        public async Task<bool> Update<T>(T amo) where T : IModelObject
        {
            if (string.IsNullOrWhiteSpace(amo.GetRecordId()))
                throw new InvalidOperationException("RecordId is empty, and cannot be!");

            string logMsg = $"[NotImplementedException] Sending {nameof(Update)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.Update));

            throw new NotImplementedException(logMsg);
        }

        public async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
        {
            // A null map or one with no keys returns a completed task with no log entry; any entry
            // at all, whatever its long value, moves on to logging.
            if (null == recordIdToLocalModifiedDateMap || !recordIdToLocalModifiedDateMap.Keys.Any())
                return;

            string logMsg = $"[NotImplementedException] Sending {nameof(UpdateRecordsAsSynced)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(UpdateRecordsAsSynced));

            throw new NotImplementedException(logMsg);
        }

        /// <summary>
        /// Not declared async, so a blank argument throws InvalidOperationException directly from
        /// the call instead of through the returned task; any one of the three being blank is
        /// enough.
        /// </summary>
        public Task<OpportunityRole> GetOpportunityRoleByEffectivePrimaryKey(string opportunityId, string contactId, string roleString)
        {
            if (string.IsNullOrWhiteSpace(opportunityId) || string.IsNullOrWhiteSpace(contactId) || string.IsNullOrWhiteSpace(roleString))
            {
                throw new InvalidOperationException("required parameters are null or empty and cannot be!");
            }

            string logMsg = $"[NotImplementedException] Sending {nameof(GetOpportunityRoleByEffectivePrimaryKey)}() request to {ServiceUri}";
            Logger.Info(logMsg, nameof(OpportunityAgent.GetOpportunityRoleByEffectivePrimaryKey));
            throw new NotImplementedException(logMsg);
        }

        public async Task<IEnumerable<Opportunity>> GetOpportunities(SharedConstants.OpportunitiesShowType opportunitiesShowType)
        {
            string logMsg = $"[NotImplementedException] Sending {nameof(GetOpportunities)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(OpportunityAgent.GetOpportunities));

            throw new NotImplementedException(logMsg);
        }

        //-----------------------------------------------------------------------------------------
        public Task<List<Opportunity>> SearchOpportunities(string term, SharedConstants.OpportunitiesShowType opportunitiesShowType)
        {
            // A blank term is only logged at Debug level and does not stop the method, which
            // carries on to the Info log as for a non-blank term.
            if (string.IsNullOrWhiteSpace(term))
            {
                Logger.Debug($"{nameof(SearchOpportunities)}(): search term is null or empty.", nameof(OpportunityAgent.SearchOpportunities));
            }

            string logMsg = $"[NotImplementedException] Sending {nameof(GetOpportunityRoleByEffectivePrimaryKey)}() request to {ServiceUri}";
            Logger.Info(logMsg, nameof(OpportunityAgent.SearchOpportunities));
            throw new NotImplementedException(logMsg);
        }
        //-----------------------------------------------------------------------------------------
        public async Task UpdateOpportunityRole(Opportunity opportunity, List<string> initialPrimaryKeyValues, OpportunityRole opportunityRole)
        {
            // Null-conditional access keeps a null opportunity or role from throwing here; a
            // missing record id, an empty key list or a missing role OpportunityId only produces a
            // Debug line, and execution continues.
            if (string.IsNullOrWhiteSpace(opportunity?.GetRecordId())
                || (null == initialPrimaryKeyValues || !initialPrimaryKeyValues.Any() || string.IsNullOrWhiteSpace(opportunityRole?.OpportunityId))
            )
            {
                Logger.Debug($"{nameof(UpdateOpportunityRole)}():one or more required parameters is null or empty."
                    , nameof(OpportunityAgent.UpdateOpportunityRole));
            }
            string logMsg = $"[NotImplementedException] Sending {nameof(GetOpportunityRoleByEffectivePrimaryKey)}() request to {ServiceUri}";
            Logger.Info(logMsg, nameof(OpportunityAgent.UpdateOpportunityRole));
            throw new NotImplementedException(logMsg);
        }
        //-----------------------------------------------------------------------------------------
        public async Task<IList<Opportunity>> GetContactRelatedOpportunities(string contactId)
        {
            // A blank contactId is recorded at Debug level but not rejected.
            if (string.IsNullOrWhiteSpace(contactId))
            {
                Logger.Debug($"{nameof(GetContactRelatedOpportunities)}(): contactId is null or empty.", nameof(GetContactRelatedOpportunities));
            }
            string logMsg = $"[NotImplementedException] Sending {nameof(GetContactRelatedOpportunities)}() request to {ServiceUri}";
            Logger.Info(logMsg, nameof(OpportunityAgent.GetContactRelatedOpportunities));
            throw new NotImplementedException(logMsg);
        }
        //-----------------------------------------------------------------------------------------
        public async Task<bool> MergeToDb(Opportunity opportunity)
        {
            // GetRecordId is called directly, so the opportunity must be non-null; a blank id is
            // rejected with the same message as the generic methods. This single-opportunity
            // overload is separate from the generic list form of MergeToDb.
            if (string.IsNullOrWhiteSpace(opportunity.GetRecordId()))
                throw new InvalidOperationException("RecordId is empty, and cannot be!");

            string logMsg = $"[NotImplementedException] Sending {nameof(Update)}() request to {ServiceUri}";

            Logger.Info(logMsg, nameof(MergeToDb));

            throw new NotImplementedException(logMsg);
        }

        public Task LoadFields(Opportunity opportunity)
        {
            throw new NotImplementedException();
        }

        public async Task<IEnumerable<Opportunity>> ListAll()
        {
            throw new NotImplementedException();
        }

        public async Task<JObject[]> GetSyncPendingItems()
        {
            // Unlike the request methods, the log text omits ServiceUri and names only the
            // operation.
            string logMsg = $"[NotImplementedException] {nameof(GetSyncPendingItems)}()";

            Logger.Info(logMsg, nameof(OpportunityAgent.GetSyncPendingItems));

            throw new NotImplementedException(logMsg);
        }

        public async Task MarkPendingSyncsDone(IList<string> ids)
        {
            // ids is not inspected, so null or empty input goes straight to the log step.
            string logMsg = $"[NotImplementedException] {nameof(MarkPendingSyncsDone)}()";

            Logger.Info(logMsg, nameof(OpportunityAgent.MarkPendingSyncsDone));

            throw new NotImplementedException(logMsg);
        }

        public async Task<Opportunity> GetFullyLoaded(string recordId)
        {
            throw new NotImplementedException();
        }
    }
}
