/*
 * A service-side repository subclass that only wires up its base class and refuses every data
 * operation. The constructor passes all dependencies, including the optional csp (null by
 * default), straight to the base constructor and writes one log line. Each overridden read, write,
 * search and sync member throws a NotSupportedException built by one shared helper, so no data
 * path runs through this class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Caching;
using Shared.Data.Repository.Service;
using Shared.Models.CoreModel;
using NorvoRo;

namespace Shared.Data.Repository.Service
{
    /// <summary>
    /// This @ModelObjectRepository is used on the service side of an N-Tier app <p>
    /// See the @COAasyncDoc for all details of the N-Tier system
    /// </summary>
    public class ServiceCustomObjectRepository : CustomObjectRepository
    {
        /// <summary>
        /// Create a new @CustomObjectRepository
        /// </summary>
        /// <param name="dbContextGenerator">the database context generator function to reload all repositories</param>
        public ServiceCustomObjectRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null)
            : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            // The base constructor has already run by this point, so whatever Logger resolves to
            // is in place; this line sets no state.
            Logger.Info("N-Tier Custom Object (Service-Side) Repo Created");
        }
    

        #region Not reached

        // No caller takes this repository from RepoFactory.GetCustomObjectRepository(): custom objects are read,
        // searched and merged through the Cx repositories (AmoRuntime.CustomObjectRepo). The members below throw.

        public override Task<bool> Create<T>(T amo) => throw NotReached(nameof(Create));
        /// <summary>
        /// These bodies are throw expressions in non-async methods, so the exception is raised at
        /// the moment of the call and never comes back inside a faulted Task.
        /// </summary>
        public override Task<bool> Delete<T>(T amo) => throw NotReached(nameof(Delete));
        public override Task<IList<T>> GetAll<T>() => throw NotReached(nameof(GetAll));
        /// <summary>
        /// Both GetAll overloads pass the same name, so their messages look the same and cannot
        /// tell the caller which overload was hit.
        /// </summary>
        public override Task<IList<T>> GetAll<T>(string whereClause, IList<string> bindVars, bool findHidden, string sortClause, int limit) => throw NotReached(nameof(GetAll));
        public override Task<IList<T>> GetAllNonHidden<T>(string whereClause, IList<string> bindVars, string sortClause, int limit) => throw NotReached(nameof(GetAllNonHidden));
        public override Task<T> GetByRecordId<T>(string recordId) => throw NotReached(nameof(GetByRecordId));
        /// <summary>
        /// The findHidden and skipMarkAsVisited arguments are never read; this overload throws
        /// exactly like the one above it.
        /// </summary>
        public override Task<T> GetByRecordId<T>(string recordId, bool findHidden, bool skipMarkAsVisited) => throw NotReached(nameof(GetByRecordId));
        public override Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) => throw NotReached(nameof(GetLatestRecordInDb));
        public override Task<IList<T>> GetMultiple<T>(IList<string> recordList) => throw NotReached(nameof(GetMultiple));
        public override Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit) => throw NotReached(nameof(GetRecentRecordsNonHidden));
        public override Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit) => throw NotReached(nameof(GetRecordsToSyncFullyLoaded));
        public override Task<SearchIndexDetails> GetSearchIndexDetails() => throw NotReached(nameof(GetSearchIndexDetails));
        public override Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) => throw NotReached(nameof(Search));
        public override Task<bool> Update<T>(T amo) => throw NotReached(nameof(Update));
        public override Task<bool> MergeToDb<T>(IList<T> amo) => throw NotReached(nameof(MergeToDb));
        /// <summary>
        /// This is the only member here that is not generic, and it returns a plain Task, yet it
        /// throws in the same way.
        /// </summary>
        public override Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap) => throw NotReached(nameof(UpdateRecordsAsSynced));

        /// <summary>
        /// The helper returns the exception rather than throwing it, so each caller writes throw
        /// itself and the expression-bodied members still compile.
        /// </summary>
        private static NotSupportedException NotReached(string member)
        {
            // For example, NotReached(nameof(Search)) gives "ServiceCustomObjectRepository.Search:
            // custom objects go through AmoRuntime.CustomObjectRepo."
            return new NotSupportedException($"{nameof(ServiceCustomObjectRepository)}.{member}: custom objects go through AmoRuntime.CustomObjectRepo.");
        }

        #endregion
    }
}
