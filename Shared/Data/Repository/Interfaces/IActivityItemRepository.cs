/*
 * Declares storage operations for VelririxActivityItem records: lookups by identifier, type or
 * related id, inserts, updates and deletes that return a success flag, and a pending-sync pair in
 * which GetSyncPendingItems yields raw JObject payloads and MarkPendingSyncsDone then takes their
 * ids.
 */
using Newtonsoft.Json.Linq;
using Shared.Models.ActivityItem;
using System.Threading.Tasks;

namespace Shared.Data.Repository.Interfaces
{
    public interface IActivityItemRepository
    {
        Task<bool> DeleteItem(VelririxActivityItem item);

        Task<VelririxActivityItem[]> GetAll();

        Task<VelririxActivityItem[]> GetAllByType(string type);

        Task<VelririxActivityItem> GetByIdentifier(string identifier);

        /// <summary>
        /// GetEmptyItem is synchronous and returns an item without a storage call in its signature;
        /// recordTypeId defaults to null.
        /// </summary>
        VelririxActivityItem GetEmptyItem(string activityType, string recordTypeId = null);

        Task<JObject[]> GetSyncPendingItems();

        Task<bool> InsertNewItem(VelririxActivityItem item);

        Task MarkPendingSyncsDone(string[] ids);

        Task<bool> UpdateItem(VelririxActivityItem item);

        Task<VelririxActivityItem[]> GetContactRelatedItems(string contactId);

        Task<VelririxActivityItem[]> GetOpportunityRelatedItems(string id);

        Task<VelririxActivityItem[]> GetRelatedItems(string id);

        void StopAllTasks();
    }
}
