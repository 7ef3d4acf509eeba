using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Data.Repository.Interfaces;
using Shared.Models.ActivityItem;
using Shared.Notification;

namespace Shared.Data.Repository
{
    /// <summary>
    /// Base class for activity item storage. Subclasses supply every query and write, while this
    /// class holds the shared dependencies, the logger and the stop flag.
    /// </summary>
    public abstract class ActivityItemRepository : IActivityItemRepository
    {
        protected const string DbLockName = "ActivityItemRepository";
        
        /// <summary>
        /// To let each function know to stop()
        /// </summary>
        protected volatile bool isStop = false;

        protected Func<NorvoRo.IContentDbContext> DbContextGenerator { get; }
        protected IMetadataProvider MetadataProvider { get; }
        protected ISourcesProvider SourcesProvider { get; }
        protected IVelririxLogFactory LogFactory { get; }
        protected IVelririxLogger Logger { get; }
        protected IClientServiceProvider ServiceProvider { get; }

        /// <summary>
        /// None of the arguments is null-checked. A null logFactory fails at the Create call below,
        /// and the other dependencies are stored as given.
        /// </summary>
        protected ActivityItemRepository(
            Func<NorvoRo.IContentDbContext> dbContextGenerator,
            IMetadataProvider metadataProvider,
            ISourcesProvider sourcesProvider,
            IVelririxLogFactory logFactory,
            IClientServiceProvider csp)
        {
            DbContextGenerator = dbContextGenerator;
            MetadataProvider = metadataProvider;
            SourcesProvider = sourcesProvider;
            LogFactory = logFactory;
            ServiceProvider = csp;
            // This must come after LogFactory is assigned, because it reads that property. It also
            // receives this before any subclass constructor body has run.
            Logger = LogFactory.Create(this);
        }

        /// <summary>
        /// Stop all tasks
        /// </summary>
        public void StopAllTasks()
        {
            // The flag is volatile so running tasks on other threads see the change without taking
            // a lock. Nothing in this class clears it again, so a stop lasts for the life of the
            // instance.
            isStop = true;
            this.Logger.Info("Stop all db tasks", "StopAllTasks");
        }

        /// <summary>
        /// Allocates custom fields activity item based on its type.
        /// </summary>
        /// <param name="activityType">Type of the custom fields containing activity item to allocate.</param>
        /// <returns>Newly allocated custom fields activity item for valid activity type, nothing otherwise.</returns>
        protected VelririxCustomFieldsActivityItem AllocateCustomFieldsActivityItemByType(
            string activityType)
        {
            // The match is exact and case-sensitive, so "task" or " Task" falls to default. A null
            // activityType also reaches default, so callers get null rather than an exception and
            // must check the result.
            switch (activityType)
            {
                case "Task":
                    return new VelririxTask();

                case "Log":
                    return new VelririxLog();

                case "Event":
                    return new VelririxOriginalEvent();

                case "Note":
                    return new VelririxNote();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets an empty VelririxActivityItem
        /// </summary>
        /// <param name="activityType"></param>
        /// <param name="recordTypeId"></param>
        /// <returns></returns>
        public abstract VelririxActivityItem GetEmptyItem(string activityType, string recordTypeId = null);
        /// <summary>
        /// Gets a JObject array that will tell us which items were updated in the database
        /// and need to be synced to the server
        /// </summary>
        /// <returns>Pending sync items</returns>
        public abstract Task<JObject[]> GetSyncPendingItems();
        /// <summary>
        /// Resolves the pending sync item by the ID of the object
        /// </summary>
        /// <param name="ids">The ids of the objects that should be resolved</param>
        /// <returns></returns>
        public abstract Task MarkPendingSyncsDone(string[] ids);
        /// <summary>
        /// Inserted a new activity item into the database
        /// </summary>
        /// <param name="item">Activity item that will be inserted</param>
        /// <returns>Success status</returns>
        public abstract Task<bool> InsertNewItem(VelririxActivityItem item);
        /// <summary>
        /// Updates an existing activity item in the database
        /// </summary>
        /// <param name="item">Activity item that will be updated</param>
        /// <returns>Success status</returns>
        public abstract Task<bool> UpdateItem(VelririxActivityItem item);
        /// <summary>
        /// Deletes an existing activity item in the database
        /// </summary>
        /// <param name="item">Activity item that will be deleted</param>
        /// <returns>Success status</returns>
        public abstract Task<bool> DeleteItem(VelririxActivityItem item);
        /// <summary>
        /// Gets VelririxActivityItem base on its ID
        /// </summary>
        /// <param name="identifier">Identifier of activity item type (the ID)</param>
        /// <returns>VelririxActivityItem that matches the identifier</returns>
        public abstract Task<VelririxActivityItem> GetByIdentifier(string identifier);
        /// <summary>
        /// Gets ALL activity items - task, log, notes, events
        /// </summary>
        /// <returns>Array of all activity items</returns>
        public abstract Task<VelririxActivityItem[]> GetAll();
        /// <summary>
        /// Gets all activity items body one type: task, log, note or event
        /// </summary>
        /// <param name="type">The type of activity item to get</param>
        /// <returns>Array of activity items</returns>
        public abstract Task<VelririxActivityItem[]> GetAllByType(string type);
        /// <summary>
        /// Gets activity items related to a contact by the contact ID
        /// </summary>
        /// <param name="contactId">Contact ID for which to look at related 
        /// activity items</param>
        /// <returns></returns>
        public abstract Task<VelririxActivityItem[]> GetContactRelatedItems(string contactId);
        /// <summary>
        /// Gets activity items that are related to an opportunity by the opportunity ID
        /// </summary>
        /// <param name="id">Opportunity ID for which we are looking at related 
        /// activity items</param>
        /// <returns>Array of activity items</returns>
        public abstract Task<VelririxActivityItem[]> GetOpportunityRelatedItems(string id);
        /// <summary>
        /// Gets all activities related to contact, opportunity or database by Lead/Shared ID
        /// </summary>
        /// <param name="id">The lead or shard ID</param>
        /// <returns></returns>
        public abstract Task<VelririxActivityItem[]> GetRelatedItems(string id);
        /// <summary>
        /// Gets all items that were tried to synced but failed
        /// </summary>
        /// <returns>All items that weren't successfully synced</returns>
        public abstract Task<SyncErrorItem[]> ListSyncErrorItems();
    }
}
