/*
 * Runs six periodic sync loops that share one cancellation source and one status stream. The
 * constructor builds a SyncRunner for each task type with its own repeat interval, and every
 * runner pushes progress events into StatusSink. Start launches each runner on the thread pool
 * with a staggered first delay. When any loop surfaces a RequiresReSyncException, the handler in
 * RunSyncRunner cancels all loops, closes content database connections, flags the user for
 * onboarding and fires the onboarding trigger. Stop cancels the shared source for good, so a
 * stopped manager cannot be started again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using SelreRia.Db.Contexts;
using SelreRia.Utilities;

namespace SelreRia.Models.Sync
{
    public class SyncManager
    {
        public class SyncStatusEvent
        {
            public string Name { get; set; }
            /// <summary>
            /// Set from local time when the event is constructed, not when a subscriber observes
            /// it.
            /// </summary>
            public DateTime Timestamp { get; set; }
            public SyncState State { get; set; }
            public SyncStatusEvent (string name, SyncState state)
            {
                Name = name;
                State = state;
                Timestamp = DateTime.Now;
            }
        }
        public enum SyncState
        {
            /// <summary>
            /// Running and Failed are aliases, so Running compares equal to Started and Failed to
            /// Faulted.
            /// </summary>
            Started, Composed, Exchanged, Completed, Faulted, Running = Started, Failed = Faulted
        }

        /// <summary>
        /// One source feeds the token to all six runners, so a single Cancel ends every loop at
        /// once.
        /// </summary>
        private readonly CancellationTokenSource _abortToken;
        public Subject<SyncStatusEvent> StatusSink { get; } = new Subject<SyncStatusEvent>();

        private readonly SyncRunner<TrickleRead> _trickleRead;
        private readonly SyncRunner<CudlRead> _cudlRead;
        private readonly SyncRunner<MeSync> _meSync;
        private readonly SyncRunner<CustomizationSync> _customizationSync;
        private readonly SyncRunner<SourcesSync> _sourcesSync;
        private readonly SyncRunner<CudlWrite> _cudlWrite;

        private readonly Logger _logger;

        public SyncManager ()
        {
            _logger = Logger.Create<string>("SyncManager");
            _abortToken = new CancellationTokenSource();

            _trickleRead = new SyncRunner<TrickleRead> (30, StatusSink, _abortToken.Token);
            _cudlRead = new SyncRunner<CudlRead>(30, StatusSink, _abortToken.Token);
            // Repeats every 10 seconds when any command-line argument is exactly -hyper, otherwise
            // every 30.
            _cudlWrite = new SyncRunner<CudlWrite>(
                Environment.GetCommandLineArgs().Any(x => x == "-hyper") ? 10 : 30, 
                StatusSink, 
                _abortToken.Token
            );

            _meSync = new SyncRunner<MeSync>(300, StatusSink, _abortToken.Token);
            _customizationSync = new SyncRunner<CustomizationSync> (120, StatusSink, _abortToken.Token);
            _sourcesSync = new SyncRunner<SourcesSync> (120, StatusSink, _abortToken.Token);
        }

        public void Start ()
        {
            if (_abortToken.IsCancellationRequested)
                throw new Exception("Sync manager already stopped");
            // First delays stagger the start: trickle and me sync begin at once, and each of the
            // other two pairs follows 2 and 4 seconds later.
            RunSyncRunner(_trickleRead, TimeSpan.Zero);
            RunSyncRunner(_cudlRead, TimeSpan.FromSeconds(2));
            RunSyncRunner(_cudlWrite, TimeSpan.FromSeconds(4));
            RunSyncRunner(_meSync, TimeSpan.Zero);
            RunSyncRunner(_customizationSync, TimeSpan.FromSeconds(2));
            RunSyncRunner(_sourcesSync, TimeSpan.FromSeconds(4));
        }

        void RunSyncRunner<T>(SyncRunner<T> sync, TimeSpan delay) where T : ISyncTask, new()
        {
            // The task is not awaited, so Start returns as soon as all six loops are queued.
            Task.Run(async () =>
            {
                try
                {
                    await sync.Run(delay);
                }
                catch (RequiresReSyncException e)
                {
                    
                    _logger.Info($"Re sync Required - State : {ServiceContext.Instance.StateManager.CurrentState} - {e.Message}");
                    // Cancelling first asks every loop to end, and the shared token also runs each
                    // runner's registered reset callback.
                    Stop();

                    ContentDbConnections.CloseAllConnections();

                    ServiceContext.Instance.User.PendingOnBoardings.Database = true;
                    ServiceContext.Instance.User.PendingOnBoardings.Metadata = true;

                    ServiceContext.Instance.StateManager.Fire(StateManager.Triggers.RequiresOnBoarding);
                }
            });
        }

        public void Stop ()
        {
            try
            {
                _logger.Info($"Stopping all syncs");
                // Cancel runs registered callbacks synchronously, including each runner's reset of
                // Running; the empty catch swallows any exception from Cancel or those callbacks.
                _abortToken?.Cancel();
                _logger.Info($"All syncs stopped");
            }
            catch { }            
        }
    }
}
