/*
 * Implements the custom-object repository interfaces as a client agent aimed at a service address
 * built from a fixed stem and a port given at construction. Operations that take input first check
 * it, either returning an empty result or throwing InvalidOperationException for rejected input.
 * They then log a message naming the request and the target address, and throw
 * NotImplementedException carrying that same message. The logger and service address are set once
 * in the constructor and read by the operations. Because the operations are async, every exception
 * they raise is stored in the returned task and surfaces when the caller awaits it, not at the
 * call itself.
 */
using Shared.Data.Repository.Interfaces;
using Shared.Models.CoreModel;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Shared.Data.Repository.Client.Agents
{
    public class CustomObjectAgent : ICustomObjectRepository, IBaseRepository
    {
        /// <summary>
        /// Holds no port; the constructor appends a colon and the port to form ServiceUri.
        /// </summary>
        private const string ServiceUriStem = @"https://127.0.0.1";

        /// <summary>
        /// Volatile, so a true written by StopAllTasks on one thread is seen by other threads that
        /// read the flag.
        /// </summary>
        protected volatile bool isStop = false;

        private ImmutableDictionary<string, string> Columns { get; }
        private ImmutableDictionary<string, string> SearchFields { get; }

        private string ServiceUri { get; }

        private IVelririxLogger Logger { get; }

        /// <summary>
        /// The logger is created first because the address message below needs it. With the default
        /// port, ServiceUri becomes the stem followed by ":3900".
        /// </summary>
        public CustomObjectAgent(IVelririxLogFactory logFactory, int port = 3900)
        {
            Logger = logFactory.Create(this);
            ServiceUri = $"{ServiceUriStem}:{port}";
            Logger.Info("N-Tier Client CustomObject Agent using request target = [" + ServiceUri + "]...");
        }

        /// <summary>
        /// Only raises the flag and logs; it does not wait for or cancel anything itself.
        /// </summary>
        public void StopAllTasks()
        {
            isStop = true;
            Logger.Info("Stop all db tasks");
        }

        /// <summary>
        /// A blank or whitespace-only record id is rejected before anything is logged, so such
        /// input never produces the request message.
        /// </summary>
        public async Task<bool> Create<T>(T amo) where T : IModelObject
        {
            if (String.IsNullOrWhiteSpace(amo.GetRecordId()))
            {
                throw new InvalidOperationException("RecordId is empty, and cannot be!");
            }

            var toThrow = "[NotImplementedException] Sending Create(" + amo.GetRecordId() + ") request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        public async Task<bool> Delete<T>(T amo) where T : IModelObject
        {
            if (String.IsNullOrWhiteSpace(amo.GetRecordId()))
            {
                throw new InvalidOperationException("RecordId is empty, and cannot be!");
            }

            var toThrow = "[NotImplementedException] Sending Delete(" + amo.GetRecordId() + ") request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// This overload has no input to check, so awaiting it always ends in
        /// NotImplementedException.
        /// </summary>
        public async Task<IList<T>> GetAll<T>() where T : IModelObject
        {
            var toThrow = "[NotImplementedException] Sending GetAll() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// Only a negative limit short-circuits. For example, limit -1 yields an empty list, while
        /// limit 0 goes on to the log and throw below.
        /// </summary>
        public async Task<IList<T>> GetAll<T>(string whereClause, IList<string> bindVars, bool findHidden, string sortClause, int limit) where T : IModelObject
        {
            if (0 > limit) { return new List<T>(); }

            var toThrow = "[NotImplementedException] Sending GetAll(...) request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// The argument check comes before the limit check. All-empty arguments therefore throw
        /// even when limit is negative. A single non-blank value is enough to pass, for example a
        /// sort clause of "name" with a null where clause and null bind variables.
        /// </summary>
        public async Task<IList<T>> GetAllNonHidden<T>(string whereClause, IList<string> bindVars, string sortClause, int limit) where T : IModelObject
        {
            if (String.IsNullOrWhiteSpace(whereClause) &&
                (null == bindVars || !bindVars.Any()) &&
                String.IsNullOrWhiteSpace(sortClause)) {
                throw new InvalidOperationException("parameters are all null or empty, and cannot be!");
            }

            if (0 > limit) { return new List<T>(); }

            var toThrow = "[NotImplementedException] Sending GetAllNonHidden(...) request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// Whitespace counts as empty here, so an id of "  " is rejected the same way as null.
        /// </summary>
        public async Task<T> GetByRecordId<T>(string recordId) where T : IModelObject
        {
            if (String.IsNullOrWhiteSpace(recordId))
            {
                throw new InvalidOperationException("RecordId is empty, and cannot be!");
            }

            var toThrow = "[NotImplementedException] Sending GetByRecordId() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// findHidden and skipMarkAsVisited are not consulted before the throw.
        /// </summary>
        public async Task<T> GetByRecordId<T>(string recordId, bool findHidden, bool skipMarkAsVisited) where T : IModelObject
        {
            if (String.IsNullOrWhiteSpace(recordId))
            {
                throw new InvalidOperationException("RecordId is empty, and cannot be!");
            }

            var toThrow = "[NotImplementedException] Sending GetByRecordId(...) request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }
        
        public async Task<ImmutableList<string>> GetChildTableNames()
        {
            var toThrow = "[NotImplementedException] Sending GetChildTableNames() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        public async Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) where T : IModelObject
        {
            var toThrow = "[NotImplementedException] Sending GetLatestRecordInDb() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// A null or empty id list completes with an empty list rather than an exception, so
        /// callers can pass an empty batch freely.
        /// </summary>
        public async Task<IList<T>> GetMultiple<T>(IList<string> recordList) where T : IModelObject
        {
            if (null == recordList || !recordList.Any()) { return new List<T>(); }

            var toThrow = "[NotImplementedException] Sending GetMultiple() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// Unlike GetAllNonHidden, there is no sort clause to count. A where clause or at least one
        /// bind variable must be present.
        /// </summary>
        public async Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit) where T : IModelObject
        {
            if (String.IsNullOrWhiteSpace(whereClause) &&
                (null == bindVars || !bindVars.Any()))
            {
                throw new InvalidOperationException("parameters are all null or empty, and cannot be!");
            }

            if (0 > limit) { return new List<T>(); }

            var toThrow = "[NotImplementedException] Sending GetRecentRecordsNonHidden() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// The bound here is 1, not 0, so a limit of 0 also returns an empty list without logging.
        /// </summary>
        public async Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit) where T : IModelObject
        {
            if (1 > limit) { return new List<T>(); }

            var toThrow = "[NotImplementedException] Sending GetRecordsToSyncFullyLoaded() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        public async Task<SearchIndexDetails> GetSearchIndexDetails()
        {
            var toThrow = "[NotImplementedException] Sending GetSearchIndexDetails() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// Rejected only when all four inputs are empty. For example, a term of "abc" alone passes
        /// the check.
        /// </summary>
        public async Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) where T : IModelObject
        {
            if (String.IsNullOrWhiteSpace(term) &&
                (null == subtypes || !subtypes.Any()) &&
                String.IsNullOrWhiteSpace(whereClause) &&
                (null == bindVars || !bindVars.Any()))
            {
                throw new InvalidOperationException("parameters are all null or empty, and cannot be!");
            }

            var toThrow = "[NotImplementedException] Sending Search() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        public async Task<bool> Update<T>(T amo) where T : IModelObject
        {
            if (String.IsNullOrWhiteSpace(amo.GetRecordId()))
            {
                throw new InvalidOperationException("RecordId is empty, and cannot be!");
            }

            var toThrow = "[NotImplementedException] Sending Update() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// A null or empty map ends the task without logging, so there is nothing to report for an
        /// empty sync batch.
        /// </summary>
        public async Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap)
        {
            if (null == recordIdToLocalModifiedDateMap || !recordIdToLocalModifiedDateMap.Keys.Any()) { return; }
            
            var toThrow = "[NotImplementedException] Sending UpdateRecordsAsSynced() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }

        /// <summary>
        /// No argument check is made; even a null or empty list reaches the log and throw.
        /// </summary>
        public async Task<bool> MergeToDb<T>(IList<T> amo) where T : IModelObject
        {
            var toThrow = "[NotImplementedException] Sending Update() request to " + ServiceUri;
            Logger.Info(toThrow);
            throw new NotImplementedException(toThrow);
        }
    }
}
