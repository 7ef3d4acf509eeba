/*
 * Serves activity items on the client by handing every read, write and sync call to a single
 * ActivityItemAgent rather than querying the database itself. The base repository still receives
 * the context generator, providers, log factory and client service provider. The overrides here
 * only await the agent and return its result unchanged. Listing sync errors is the one operation
 * not delegated.
 */
using System;
using NorvoRo;
using Shared.Data.Repository.Client.Agents;
using Shared.Models.ActivityItem;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Shared.Notification;

namespace Shared.Data.Repository.Client
{
    public class ClientActivityItemRepository : ActivityItemRepository
    {
        /// <summary>
        /// Built once in the constructor and shared by all overrides, so every call goes through
        /// the same agent instance.
        /// </summary>
        private readonly ActivityItemAgent _agent;

        public ClientActivityItemRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp) : 
            base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Debug("Client-side ActivityItem Repo Created", ".ctor");
            // The agent is created after the base constructor has run, and the debug line above
            // uses the Logger that the base class supplies.
            _agent = new ActivityItemAgent(logFactory, 3900);
        }

        public async override Task<bool> DeleteItem(VelririxActivityItem item)
        {
            return await _agent.DeleteItem(item);
        }

        public async override Task<VelririxActivityItem[]> GetAll()
        {
            return await _agent.GetAll();
        }

        public async override Task<VelririxActivityItem[]> GetAllByType(string type)
        {
            return await _agent.GetAllByType(type);
        }

        public async override Task<VelririxActivityItem> GetByIdentifier(string identifier)
        {
            return await _agent.GetByIdentifier(identifier);
        }

        /// <summary>
        /// Unlike the other members this is synchronous, and a null recordTypeId is passed to the
        /// agent as is.
        /// </summary>
        public override VelririxActivityItem GetEmptyItem(string activityType, string recordTypeId = null)
        {
            return _agent.GetEmptyItem(activityType, recordTypeId);
        }

        public async override Task<JObject[]> GetSyncPendingItems()
        {
            return await _agent.GetSyncPendingItems();
        }

        public async override Task<bool> InsertNewItem(VelririxActivityItem item)
        {
            return await _agent.InsertNewItem(item);
        }

        public async override Task MarkPendingSyncsDone(string[] ids)
        {
            await _agent.MarkPendingSyncsDone(ids);
        }

        public async override Task<bool> UpdateItem(VelririxActivityItem item)
        {
            return await _agent.UpdateItem(item);
        }

        public async override Task<VelririxActivityItem[]> GetContactRelatedItems(string contactId)
        {
            return await _agent.GetContactRelatedItems(contactId);
        }

        public async override Task<VelririxActivityItem[]> GetOpportunityRelatedItems(string id)
        {
            return await _agent.GetOpportunityRelatedItems(id);
        }

        public async override Task<VelririxActivityItem[]> GetRelatedItems(string id)
        {
            return await _agent.GetRelatedItems(id);
        }

        /// <summary>
        /// Callers get NotSupportedException here instead of an empty array, so client code must
        /// not ask this repository for sync errors.
        /// </summary>
        public override Task<SyncErrorItem[]> ListSyncErrorItems()
        {
            throw new NotSupportedException();
        }
    }
}
