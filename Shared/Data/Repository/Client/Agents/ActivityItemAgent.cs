/*
 * Implements the activity item repository interface as a client agent whose target address is
 * built once in the constructor from a fixed local https stem and a port. Several methods check
 * their argument first and return an empty or false result at once when it is null or empty.
 * Otherwise, most calls log a message naming the target address and then throw. No state is shared
 * between calls except the address and the logger.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Data.Repository.Interfaces;
using Shared.Models.ActivityItem;

namespace Shared.Data.Repository.Client.Agents {
    public class ActivityItemAgent : IActivityItemRepository {
        private string ServiceUri { get; }
        private IVelririxLogger Logger { get; }
        private const string ServiceUriStem = "https://127.0.0.1";
        private const string InvalidOpMsg = "Invalid Agent request. It must be performed by the calling repository instance.";
        protected volatile bool isStop;

        /// <summary>
        /// The logger is created first and ServiceUri is assigned next, because the log line that
        /// follows reads both; swapping these steps would log an empty target or use a null logger.
        /// </summary>
        public ActivityItemAgent(IVelririxLogFactory logFactory, int port = 3900) {
            Logger = logFactory.Create<ActivityItemAgent>(this);
            ServiceUri = $"{ServiceUriStem}:{port}";
            Logger.Info($"N-Tier Client Contact Agent using request target = [{ServiceUri}]...");
        }

        public void StopAllTasks() {
            isStop = true;
            Logger.Info("Stop all db tasks");
       }

        public async Task<VelririxActivityItem[]> GetAll() {
            var msg = $"[NotImplementedException] Sending GetAll() request to {ServiceUri}";
            Logger.Info(msg);
            throw new NotImplementedException(msg);
        }

        /// <summary>
        /// A null or empty type gives an empty array rather than null, so a caller can loop over
        /// the result without a null check; nothing is logged in that case.
        /// </summary>
        public async Task<VelririxActivityItem[]> GetAllByType(string type) {
            if (string.IsNullOrEmpty(type)) {
                return new VelririxActivityItem[] { };
            }
            var msg = $"[NotImplementedException] Sending GetAll() request to {ServiceUri}";
            Logger.Info(msg);
            throw new NotImplementedException(msg);
        }

        /// <summary>
        /// A null or empty identifier returns null before anything is logged, so callers see the
        /// same result as for an item that was not found.
        /// </summary>
        public async Task<VelririxActivityItem> GetByIdentifier(string identifier) {
            if (string.IsNullOrEmpty(identifier)) {
                return null;
            }
            var msg = $"[NotImplementedException] Sending GetAll() request to {ServiceUri}";
            Logger.Info(msg);
            throw new NotImplementedException(msg);
        }

        /// <summary>
        /// A null item returns false at once; only a non-null item reaches the logging and the
        /// exception.
        /// </summary>
        public async Task<bool> InsertNewItem(VelririxActivityItem item) {
            if (item == null) {
                return false;
            }
            var msg = $"[NotImplementedException] Sending GetAll() request to {ServiceUri}";
            Logger.Info(msg);
            throw new NotImplementedException(msg);
        }

        /// <summary>
        /// As with insert, a null item is rejected with false before any logging.
        /// </summary>
        public async Task<bool> UpdateItem(VelririxActivityItem item) {
            if (item == null) {
                return false;
            }
            var msg = $"[NotImplementedException] Sending GetAll() request to {ServiceUri}";
            Logger.Info(msg);
            throw new NotImplementedException(msg);
        }

        public Task<VelririxActivityItem[]> GetContactRelatedItems(string contactId) {
            var msg = "[NotImplementedException]";
            Logger.Info(msg);
            throw new NotImplementedException(msg);
        }

        public async Task<VelririxActivityItem[]> GetOpportunityRelatedItems(string id) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A null item returns false without logging or throwing.
        /// </summary>
        public async Task<bool> DeleteItem(VelririxActivityItem item) {
            if (item == null) {
                return false;
            }
            var msg = $"[NotImplementedException] Sending GetAll() request to {ServiceUri}";
            Logger.Info(msg);
            throw new NotImplementedException(msg);
        }

        public VelririxActivityItem GetEmptyItem(string activityType, string recordTypeId = null) {
            throw new NotImplementedException(nameof(GetEmptyItem));
        }

        public async Task<JObject[]> GetSyncPendingItems() {
            var msg = $"[NotImplementedException] Sending GetAll() request to {ServiceUri}";
            Logger.Info(msg);
            throw new NotImplementedException(msg);
        }

        /// <summary>
        /// A null or empty id array completes the returned task at once with no logging, so callers
        /// may pass an empty batch freely.
        /// </summary>
        public async Task MarkPendingSyncsDone(string[] ids) {
            if (ids == null || ids.Length == 0) {
                return;
            }
            var msg = $"[NotImplementedException] Sending GetAll() request to {ServiceUri}";
            Logger.Info(msg);
            throw new NotImplementedException(msg);
        }

        public async Task<VelririxActivityItem[]> GetRelatedItems(string id) {
            throw new NotImplementedException();
        }
    }
}
