/*
 * Runs the download half of the CUDL sync as three phases that share state through instance
 * fields. Compose reads the stored version and timestamp from the single ZCUDLSYNCVERSION row,
 * Exchange asks the server for changes since then and polls until the result is ready, and Process
 * turns the returned objects into activity items, queues them and confirms the request. SaveBounds
 * writes the new version and bounds back, so the next run starts where this one ended.
 * ProcessInitialActivities feeds a seed JSON file through the same ProcessData path outside the
 * normal phases.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Data;
using Shared.Data.Repository.Service.Converters;
using System.Threading.Tasks;
using SelreRia.Utilities;

namespace SelreRia.Models.Sync
{
    public class CudlRead : SyncTaskBase
    {
        /// <summary>
        /// Stored version read in Compose and sent as the starting point of the read request; 0
        /// when no version row exists yet.
        /// </summary>
        int _fromVersion;
        long _timestamp;
        /// <summary>
        /// Raw objects from a successful status poll, kept by Exchange for Process; null until a
        /// poll reports Success.
        /// </summary>
        JArray _objects;
        /// <summary>
        /// Server-reported top version and sync bounds, filled together with _objects and handed to
        /// ProcessData so SaveBounds can persist them.
        /// </summary>
        int _topVersion;
        long _lowerBound;
        long _upperBound;

        public CudlRead()
        {
            _logger = SelreRia.Utilities.Logger.Create<CudlRead>(this);
            _syncName = "CudlRead";
            _lockOwnershipTag = "SyncTask:CudlRead";
        }

        public async override Task Compose()
        {
            // User context must be set up before the database context and server calls that
            // follow.
            SetupUserCtx();
            using (await Lock())
            {
                try
                {
                    using (var ctx = new SelreRia.Db.Contexts.ContentDbContext())
                    {
                        // A missing row gives version 0 and timestamp 0, so the request then asks
                        // for everything from the start.
                        var zversionProp = ctx.ZCUDLSYNCVERSION.FirstOrDefault(); //Should be only one

                        _fromVersion = zversionProp?.ZVERSION ?? 0;
                        _timestamp = zversionProp?.ZTIMESTAMP ?? 0;


                        _logger.Debug($"{_syncName}::Composition completed", "Compose");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"{_syncName}::Error in composition phase", ex, "Compose");
                    Crashes.TrackError(ex);
                    _faulted = true;
                }
            }

            // Adds a short random pause of 20 to 29 ms, since Next(10) returns 0 to 9, after the
            // lock has been released.
            await Task.Delay(20 + new System.Random().Next(10));
        }

        public async override Task Exchange()
        {
            if (ServiceContext.Instance.DisableSyncs)
                return;

            if (_faulted || _cancellationToken.IsCancellationRequested)
                return;

            _logger.Debug($"{_syncName}::Exchange Started", "Exchange");

            try
            {
                var cudlReq = await _server.RequestCudlRead(_fromVersion.GetInvariantString(), _timestamp.GetInvariantString());
                _requestId = cudlReq.RequestId;

                // Error code 119 or a missing request id cannot be polled, so both become a resync
                // request that the catch below marks as faulted and rethrows.
                if (cudlReq.ErrorCode == 119 || string.IsNullOrEmpty(_requestId))
                {
                    throw new RequiresReSyncException($"Cudl Read ErrorCode: {cudlReq.ErrorCode} - _requestId: {_requestId}");
                }

                // Polls the request status until it reports Success, the token is cancelled, or
                // any other status ends the loop; the token is also passed to Task.Run so
                // cancellation before it starts raises OperationCanceledException.
                await Task.Run(async () =>
                {
                    bool completed = false;
                    while (!completed && !_cancellationToken.IsCancellationRequested)
                    {
                        var reqStatus = await _server.GetCudlReadStatus(cudlReq.RequestId);

                        // On Success the payload and bounds are copied into the fields Process
                        // reads; missing sync bounds become 0 for both ends.
                        if(reqStatus != null && "Success".Equals(reqStatus.Status))
                        {
                            _logger.Debug($"Success({_requestId})({reqStatus.Objects?.Count ?? 0})", "Exchange");
                            completed = true;
                            _objects = reqStatus.Objects;
                            _topVersion = reqStatus.TopVersion;
                            _lowerBound = reqStatus.SyncBounds?.Lower ?? 0;
                            _upperBound = reqStatus.SyncBounds?.Upper ?? 0;
                        }
                        else if ("Pending".Equals(reqStatus?.Status))
                        {
                            _logger.Debug($"Pending({_requestId})::retry in 3s", "Exchange");
                            await Task.Delay(retryInterval);
                        }
                        else
                        {
                            _logger.Debug($"Abort -- Error({_requestId}) Status({reqStatus?.Status})", "Exchange");
                            _faulted = true;
                            break;
                        }
                    }
                }, _cancellationToken);

            }
            catch (RequiresReSyncException ex)
            {
                _logger.Info($"Resync Required. Aborting {ex.Message}", "Exchange");
                _faulted = true;
                throw;
            }
            catch (OperationCanceledException)
            {
                _faulted = true;
            }
            catch (Exception ex)
            {
                _logger.Error($"{_syncName}::Error in exchange phase", ex, "Exchange");
                Crashes.TrackError(ex);
                _faulted = true;
                throw;
            }
            _logger.Debug($"{_syncName}::Exchange Completed", "Exchange");
        }

        public async override Task Process()
        {
            if (ServiceContext.Instance.DisableSyncs)
                return;

            if (_faulted || _cancellationToken.IsCancellationRequested)
                return;

            // Runs before the server confirmation, so if ProcessData throws, the request is never
            // confirmed and the exception leaves Process.
            await ProcessData(_objects, _topVersion, _lowerBound, _upperBound);
            try
            {
                await _server.ConfirmCudlRead(_requestId);
            }
            catch (RequiresReSyncException ex)
            {
                _logger.Info($"Resync Required. Aborting {ex.Message}", "Process");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error($"{_syncName}::Error when confirming Cudl Read", ex, "Process");
                Crashes.TrackError(ex);
            }

            ServiceContext.Instance.EventBus.NotifyEvent(new AppSyncEventData(AppSyncEventData.UpdateType.Read));

            _logger.Debug($"{_syncName}::Processing Done", "Process");
        }

        /// <summary>
        /// Processes the initialActivities.json file under the user's content folder, which has the
        /// same shape as a read status response. The file is deleted only after ProcessData
        /// succeeds. Every exception is logged and swallowed, so on failure the file stays in place
        /// for the next call.
        /// </summary>
        public async Task ProcessInitialActivities()
        {
            try
            {
                SetupUserCtx();
                var filePath = System.IO.Path.Combine(_user.DataFolder, "content", "initialActivities.json");
                if (!System.IO.File.Exists(filePath))
                {
                    _logger.Info($"{_syncName}::ProcessInitialActivities - No json file found. Skipping initial activities", "ProcessInitialActivities");
                    return;
                }
                var response = JsonConvert.DeserializeObject<SyncServer.CudlReadSyncStatus>(System.IO.File.ReadAllText(filePath));

                _logger.Info($"{_syncName}::ProcessInitialActivities - {response.Objects?.Count}", "ProcessInitialActivities");
                var objects = response?.Objects;
                var topVersion = response?.TopVersion ?? 0;
                var lowerBound = response?.SyncBounds?.Lower ?? 0;
                var upperBound = response?.SyncBounds?.Upper ?? 0;
                await ProcessData(objects, topVersion, lowerBound, upperBound);
                _logger.Info($"{_syncName}::ProcessInitialActivities - Completed", "ProcessInitialActivities");
                System.IO.File.Delete(filePath);
                _logger.Info($"{_syncName}::ProcessInitialActivities - Cleanup - File Removed", "ProcessInitialActivities");
            }
            catch (Exception ex)
            {
                _logger.Error($"{_syncName}::ProcessInitialActivities - {ex.Message}", ex, "ProcessInitialActivities");
            }
        }
        /// <summary>
        /// Converts each object to an activity item, splits Syrivex event items that carry unpush
        /// ids into a pseudo-delete change set, and queues both change sets. It then saves the
        /// bounds. With no objects it still saves the bounds, so the version can advance on an
        /// empty result.
        /// </summary>
        private async Task ProcessData(JArray objects, int topVersion, long lowerBound, long upperBound)
        {
            _logger.Debug($"{_syncName}::Processing Data {objects?.Count}", "ProcessData");

            var arrList = new ArrayList();
            var syrivexList = new ArrayList();
            if (objects?.Any() != true)
            {
                _logger.Info($"{_syncName}::ProcessData -  No data found", "ProcessData");
                await SaveBounds(topVersion, lowerBound, upperBound);
                return;
            }

            foreach (var obj in objects)
            {
                var activity = VelririxActivityItemConverter.TransformActivityItemFromJObject((JObject)obj
                    , ServiceContext.Instance.SourcesProvider
                    , ServiceContext.Instance.ServiceInteractions.MetadataProvider
                    , ServiceContext.Instance.ServiceInteractions);

                // Objects the converter cannot turn into an activity return null and are skipped
                // without stopping the batch.
                if (activity == null)
                    continue;

                if(activity.GetActivityItemType() == "Event" && activity.IsSyrivex() && activity.ContainsUnpushIds())
                {
                    // Change tracking starts before MarkAsDeleted, so the deletion falls within
                    // the tracked changes of the item.
                    activity.BeginChangeTracking();
                    activity.MarkAsDeleted();
                    syrivexList.Add(activity);
                }
                else
                {
                    arrList.Add(activity);
                }
            }

            try
            {
                // The main change set is queued even when it is empty, for example when every item
                // went to the pseudo-delete list.
                var changeSet = new ActivityItemChangeSet(SyncSource.SyrivexCudlRead, arrList);
                ServiceContext.Instance.ServiceInteractions.RepoFactory.GetActivityItemQueue().Update(changeSet);

                if (syrivexList.Count > 0)
                {
                    var changeSet2 = new ActivityItemChangeSet(SyncSource.SyrivexCudlPseudoDelete, syrivexList);
                    ServiceContext.Instance.ServiceInteractions.RepoFactory.GetActivityItemQueue().Update(changeSet2);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Cudl Read: Error in updating activity ", ex, "ProcessData");
                throw;
            }

            await Task.Delay(10);
            await SaveBounds(topVersion, lowerBound, upperBound);

        }

        /// <summary>
        /// Takes the sync lock and either updates the single version row or creates it. Version and
        /// timestamp only move forward through Math.Max: with a stored version of 40 and a
        /// topVersion of 35, 40 is kept. The lower and upper bounds are always overwritten with the
        /// latest values.
        /// </summary>
        private async Task SaveBounds(int topVersion, long lowerBound, long upperBound)
        {
            using (await Lock())
            {
                using (var ctx = new SelreRia.Db.Contexts.ContentDbContext())
                {
                    var zversionProp = ctx.ZCUDLSYNCVERSION.FirstOrDefault(); //Should be only one
                    if (zversionProp != null)
                    {
                        zversionProp.ZVERSION = Math.Max(zversionProp.ZVERSION, topVersion);
                        zversionProp.ZTIMESTAMP = Math.Max(zversionProp.ZTIMESTAMP, upperBound);
                        zversionProp.ZLOWERBOUNDS = lowerBound;
                        zversionProp.ZUPPERBOUNDS = upperBound;
                    }
                    else
                    {
                        var newZVersion = new NorvoRo.ZCUDLSYNCVERSION()
                        {
                            ZVERSION = topVersion,
                            ZTIMESTAMP = upperBound,
                            ZLOWERBOUNDS = lowerBound,
                            ZUPPERBOUNDS = upperBound,
                        };
                        ctx.ZCUDLSYNCVERSION.Add(newZVersion);
                    }

                    await ctx.SaveChangesAsync();

                    _logger.Debug($"{_syncName}::DB updated with new top version and timestamps", "SaveBounds");
                }
            }
        }
    }
}
