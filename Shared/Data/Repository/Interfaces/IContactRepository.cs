/*
 * Extends the base repository with contact queries that relate merged contacts to the original
 * contacts behind them, through GetOriginalContactsFullyLoaded and GetMergedContactId. It also
 * tracks favorites and visit times, and offers the same GetSyncPendingItems and
 * MarkPendingSyncsDone pair as the other repositories, here taking an IList of ids.
 */
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Data.Repository.Interfaces
{
    public interface IContactRepository : IBaseRepository
    {
        Task<IList<string>> DeleteUnusedMergedContacts(IList<string> recordIds);

        Task<Dictionary<string, string>> GetContactMap();
        
        Task<IList<T>> GetContactsBySourceIdNonHidden<T>(int sourceId) where T : IModelObject;

        Task<IList<T>> GetContactsByEmail<T>(string email) where T : IModelObject;

        Task<IList<T>> GetMergedContactsByTypes<T>(IList<string> contactTypes, bool withEmails) where T : IModelObject;

        Task<IList<T>> GetMergedFavoriteContacts<T>() where T : IModelObject;

        Task<IList<T>> GetMergedContactsByCompanyRecordId<T>(string companyId) where T : IModelObject;

        Task<IList<T>> GetOriginalContactsFullyLoaded<T>(string mergedContactId, bool findHidden) where T : IModelObject;

        Task<string> GetMergedContactId(string contactId);

        Task<JObject[]> GetSyncPendingItems();

        Task MarkPendingSyncsDone(IList<string> ids);

        Task UpdateFavorite<T>(T contact, bool isFavorite) where T : IModelObject;

        Task MakeFavorite(IList<string> contactIds);

        Task<bool> UpdateMergedContactRecordId(string recordId, string newMergedContactRecordId);

        Task<IList<T>> GetAccountRelatedContacts<T>(string accountId) where T : IModelObject;

        Task<IList<T>> GetAccountRelatedLiteContacts<T>(string accountId) where T : IContactLite;

        /// <summary>
        /// Recent-record queries default to 10 results, while the base repository's list queries
        /// default to 100.
        /// </summary>
        Task<IList<string>> GetRecentRecordsIdNonHidden(int limit = 10);

        Task<IDictionary<string, long>> GetRecentRecordsIdTimeNonHidden(int limit = 10);

        /// <summary>
        /// There are two overloads: one stamps a single contact with a DateTime, and the other
        /// applies a map from string keys to long time values in bulk.
        /// </summary>
        Task UpdateVisitedAt(AbstractContact ac, DateTime utcDateTime);

        Task UpdateVisitedAt(IDictionary<string, long> contactsVisitedAt);

        Task<IList<string>> GetFavoriteIds();

        /// <summary>
        /// The lite variants mirror GetAll and GetByRecordId from the base repository, with the
        /// same default arguments, but are constrained to IContactLite instead of IModelObject.
        /// </summary>
        Task<IList<T>> GetAllLite<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100) where T : IContactLite;

        Task<T> GetLiteContactByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) where T : IContactLite;
    }
}
