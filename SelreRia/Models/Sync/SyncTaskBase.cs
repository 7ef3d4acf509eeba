using System;
using System.Threading;
using System.Threading.Tasks;
using SelreRia.Db;
using SelreRia.Utilities;

namespace SelreRia.Models.Sync
{
    /// <summary>
    /// Base support class for sync tasks
    /// </summary>
    public class SyncTaskBase : ISyncTask
    {
        /// <summary>
        /// Delay in milliseconds between status polls. errorRetryInterval is derived from it as
        /// 3000 × 2 = 6000 ms.
        /// </summary>
        protected const int retryInterval = 3000;
        protected const int errorRetryInterval = retryInterval * 2;

        protected Logger _logger;
        protected bool _faulted;

        public bool Faulted => _faulted;

        protected CancellationToken _cancellationToken;
        protected string _lockOwnershipTag;
        protected string _syncName;

        protected string _requestId;
        protected UserContext _user;
        protected SyncServer _server;

        /// <summary>
        /// Subclasses read this token between steps and return early once cancellation is
        /// requested.
        /// </summary>
        public virtual void Init (CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _logger.Debug($"{_syncName} Initialized");
        }

        /// <summary>
        /// Step 1: Send a request to server for some sync
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public virtual async Task Compose () { }

        /// <summary>
        /// Step 2: Await and verify server response for a sync
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public virtual async Task Exchange () { }

        /// <summary>
        /// Step 3: Apply sync data
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public virtual async Task Process () { }

        /// <summary>
        /// Helper function to create <see cref="IDisposable"/> scoped identifier for performing work under an exclusive lock
        /// </summary>
        /// <returns><see cref="IDisposable"/></returns>
        protected async Task<IDisposable> Lock ()
        {
            return await DbHelper.ContentDb.Acquire (_lockOwnershipTag);
        }

        /// <summary>
        /// With no current user, this marks the task faulted and leaves _server unset. Later steps
        /// check the fault flag before they touch the server.
        /// </summary>
        protected void SetupUserCtx ()
        {
            _user = ServiceContext.Instance.User;

            if (_user == null)
            { 
                _faulted = true;
                return;
            }

            _server = new SyncServer ();
        }
    }
}
