/*
 * Declares the generic record store that the contact and opportunity repositories extend. It
 * covers creating, updating, deleting and merging IModelObject records, filtered queries with
 * string where and sort clauses plus bind variables, search, and sync bookkeeping through
 * GetRecordsToSyncFullyLoaded and UpdateRecordsAsSynced.
 */
using Shared.Metadata;
using Shared.Models.Model;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Shared.Models.CoreModel
{
    public interface IBaseRepository
    {
        void StopAllTasks();

        Task<bool> Create<T>(T amo) where T : IModelObject;

        Task<bool> Delete<T>(T amo) where T : IModelObject;

        /// <summary>
        /// By default the where and sort clauses are empty, bind variables are null, hidden records
        /// are included and at most 100 rows return; GetAllNonHidden has the same defaults without
        /// the hidden flag.
        /// </summary>
        Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100) where T : IModelObject;

        Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null, string sortClause = "", int limit = 100) where T : IModelObject;

        /// <summary>
        /// Unlike GetAll, findHidden defaults to false here, and skipMarkAsVisited defaults to
        /// true.
        /// </summary>
        Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) where T : IModelObject;

        Task<ImmutableList<string>> GetChildTableNames();

        Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) where T : IModelObject;

        Task<IList<T>> GetMultiple<T>(IList<string> recordList) where T : IModelObject;

        Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100) where T : IModelObject;

        Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100) where T : IModelObject;

        Task<SearchIndexDetails> GetSearchIndexDetails();

        Task<bool> MergeToDb<T>(IList<T> amo) where T : Models.CoreModel.IModelObject;

        Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) where T : Models.CoreModel.IModelObject;

        Task<bool> Update<T>(T amo) where T : IModelObject;

        /// <summary>
        /// The map is keyed by record id string, with a long value that the parameter name calls
        /// the local modified date.
        /// </summary>
        Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap);
    }
}
