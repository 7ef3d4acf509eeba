/*
 * Drives one sync task type in a loop: each cycle creates a fresh task, runs its Compose, Exchange
 * and Process steps in order, reports progress to the shared status subject, then waits a fixed
 * interval. Run keeps looping until the shared token is cancelled, while RunOnce performs a single
 * cycle without status events. Ordinary errors are logged, sent to crash tracking and reported as
 * Faulted without stopping the loop. RequiresReSyncException is the only exception the step
 * handler rethrows, so it leaves the loop and reaches the caller of Run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using SelreRia.Utilities;
using Microsoft.AppCenter.Crashes;
using System.Collections.Concurrent;

namespace SelreRia.Models.Sync
{
    /// <summary>
    /// Exception to represent a failed sync execution
    /// </summary>
    public class SyncRunException : Exception
    {
        public SyncRunException () : base ("Sync Execution failed") { }
    }

    /// <summary>
    /// Runner for a given kind of sync
    /// </summary>
    /// <typeparam name="T"><see cref="Type"/> parameter for generic execution restricted to instances of <see cref="ISyncTask"/></typeparam>
    public class SyncRunner<T> where T : ISyncTask, new()
    {
        /// <summary>
        /// Pause between cycles in seconds, applied after each cycle whether it completed or
        /// faulted.
        /// </summary>
        private readonly int _intervalSeconds;
        private readonly Subject<SyncManager.SyncStatusEvent> _statusSink;
        private readonly Logger _logger;
        private readonly string _name;

        private CancellationToken _cancellationToken;
        /// <summary>
        /// Holds the loop started by Run; the cancellation callback clears it to null.
        /// </summary>
        private Task _task;

        /// <summary>
        /// True while a cycle is executing; false between cycles and after cancellation.
        /// </summary>
        public bool Running { get; private set; }

        public SyncRunner (int intervalSeconds, Subject<SyncManager.SyncStatusEvent> statusSink, CancellationToken cancellationToken)
        {
            _name = typeof(T).Name;
            _logger = Logger.Create<string> ($"SyncRunner[{_name}]");
            _intervalSeconds = intervalSeconds;
            _statusSink = statusSink;
            _cancellationToken = cancellationToken;

            // Runs when the token is cancelled, or at once if it already was, resetting state so
            // the runner reads as idle.
            _cancellationToken.Register (() => 
            {
                _task = null;
                Running = false;
            });
        }

        /// <summary>
        /// Runs all syncs until cancellation token is invoked
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public async Task Run (TimeSpan delay)
        {
            _task = Task.Run (async () =>
            {
                // A zero delay skips the wait, which is how SyncManager starts some runners
                // immediately.
                if (delay != TimeSpan.Zero)
                {
                    try
                    {
                        await Task.Delay(delay, _cancellationToken);
                    }
                    catch (Exception e)
                    {
                        // A cancellation during the initial wait also lands here and is logged and
                        // tracked. The while check then sees the cancelled token, so no cycle
                        // runs.
                        _logger.Info($"Error waiting({delay}). Caught {e.GetType()}, Message={e.Message}.");
                        
                        Crashes.TrackError (e);
                    }
                }
                while (!_cancellationToken.IsCancellationRequested)
                {
                    Running = true;
                    _statusSink.OnNext (new SyncManager.SyncStatusEvent (_name, SyncManager.SyncState.Started));

                    _logger.Debug ($"Executing Sync task");
                    
                    // A new instance per cycle, so no task state carries over from one cycle to
                    // the next.
                    var syncTask = new T ();
                    syncTask.Init (_cancellationToken);

                    // Awaited, so the steps of one cycle never overlap the next. If the token is
                    // already cancelled when this is scheduled, the await throws
                    // TaskCanceledException, which nothing here catches, and Run ends.
                    await Task.Run (async() =>
                    {
                        try
                        {
                            _logger.Debug("Compose");
                            await syncTask.Compose();
                            // Each event is sent only after its step finishes. A subscriber
                            // therefore sees Started, Composed, Exchanged and Completed, or
                            // Faulted after whichever step threw.
                            _statusSink.OnNext (new SyncManager.SyncStatusEvent (_name, SyncManager.SyncState.Composed));

                            _logger.Debug("Exchange");
                            await syncTask.Exchange();
                            _statusSink.OnNext (new SyncManager.SyncStatusEvent (_name, SyncManager.SyncState.Exchanged));

                            _logger.Debug("Process");
                            await syncTask.Process();
                            _statusSink.OnNext (new SyncManager.SyncStatusEvent (_name, SyncManager.SyncState.Completed));
                        }
                        catch (TaskCanceledException) { }
                        catch (OperationCanceledException) { }
                        catch (RequiresReSyncException e)
                        {
                            _logger.Info($"Resync Required - {e.Message}");
                            // Rethrown out of the loop, ending Run; SyncManager's handler then
                            // stops every runner.
                            throw;
                        }
                        catch(Exception e)
                        {
                            _logger.Error("Error running sync", e);
                            Crashes.TrackError(e);
                            // The loop carries on after a fault and retries after the normal
                            // interval.
                            _statusSink.OnNext (new SyncManager.SyncStatusEvent (_name, SyncManager.SyncState.Faulted));
                        }
                    }, _cancellationToken);

                    _logger.Debug ($"Completed Sync task");
                    Running = false;

                    try
                    {
                        // Converts seconds to milliseconds: an interval of 30 waits 30000 ms.
                        // Cancellation ends the wait early, and the loop condition then exits.
                        await Task.Delay (_intervalSeconds * 1000, _cancellationToken);
                    }
                    catch (TaskCanceledException) { }
                    catch (OperationCanceledException) { }
                    catch (Exception e)
                    {
                        _logger.Info($"Error running task. Caught {e.GetType()}, Message={e.Message}.");
                        
                        Crashes.TrackError (e);
                    }
                }
            }, _cancellationToken);

            // Run completes only when the loop ends, either by cancellation or by a rethrown
            // exception.
            await _task;
        }

        public async Task RunOnce ()
        {
            // No token is passed to this Task.Run, and no status events or crash reports are sent.
            // A required resync is logged and ignored rather than rethrown.
            await Task.Run (async() =>
            {
                Running = true;
                    
                _logger.Debug ($"Executing Sync task");
                
                var syncTask = new T ();
                syncTask.Init (_cancellationToken);

                
                try
                {
                    _logger.Debug("Compose");
                    await syncTask.Compose();

                    _logger.Debug("Exchange");
                    await syncTask.Exchange();

                    _logger.Debug("Process");
                    await syncTask.Process();
                }
                catch (TaskCanceledException) { }
                catch (OperationCanceledException) { }
                catch (RequiresReSyncException e)
                {
                    _logger.Info($"Ignoring : Resync Required. {e.Message}");
                }
                catch(Exception e)
                {
                    _logger.Error($"Error({e.GetType()}, Message={e.Message}) running sync.", e);
                }

                _logger.Debug ($"Completed Sync task");
                Running = false;
            });
        }
    }
}
