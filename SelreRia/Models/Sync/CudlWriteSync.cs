/*
 * Runs the upload half of the CUDL sync. Compose gathers every sync-pending item from the
 * activity, contact, opportunity and custom object repositories into one array and wraps it with
 * the stored version and timestamp. Exchange posts that request and polls until the server reports
 * Success. Process then clears the pending flags for the uploaded ids. When nothing is pending,
 * _hasData is false and the later phases return at once.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using Shared.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelreRia.Models.Sync
{
    public class CudlWrite : SyncTaskBase
    {
        int _fromVersion;
        long _timestamp;
        JObject _reqObj;
        bool _hasData;
        /// <summary>
        /// The merged pending items from all four repositories; Process reads their "id" values to
        /// clear pending flags.
        /// </summary>
        JObject[] _data;

        public CudlWrite()
        {
            _logger = SelreRia.Utilities.Logger.Create<CudlWrite>(this);
            _syncName = "CudlWrite";
            _lockOwnershipTag = "SyncTask:CudlWrite";
        }

        /// <summary>
        /// Concatenates the arrays in order and skips null or empty ones; Sum ignores null lengths.
        /// For example, arrays of length 2, null and 3 give 5 slots, filled at offsets 0 and 2. A
        /// null argument or a total of 0 returns an empty array.
        /// </summary>
        private JObject[] Merge(params JObject[][] objects)
        {
            var totalCount = objects?.Sum(x => x?.Length);
            if (totalCount == null || totalCount == 0)
                return new JObject[0];

            var result = new JObject[totalCount.Value];
            int start = 0;
            foreach (var arr in objects)
            {
                if (arr == null || arr.Length == 0) continue;
                arr.CopyTo(result, start);
                start = start + arr.Length;
            }

            return result;
        }
        public async override Task Compose()
        {
            SetupUserCtx();
            using (var l = await Lock())
            {
                try
                {
                    using (var ctx = new SelreRia.Db.Contexts.ContentDbContext())
                    {
                        var zVersionItem = ctx.ZCUDLSYNCVERSION.FirstOrDefault();

                        _fromVersion = zVersionItem?.ZVERSION ?? 0;
                        _timestamp = zVersionItem?.ZTIMESTAMP ?? 0;

                        // All four pending lists are read inside the sync lock, so the snapshot
                        // for upload is taken in one step.
                        var syncPendingActivities = await ServiceContext.Instance.ServiceInteractions.RepoFactory.GetActivityItemRepository().GetSyncPendingItems();
                        var syncPendingContacts = await ServiceContext.Instance.ServiceInteractions.AmoRuntime.ContactRepo.GetSyncPendingItems();
                        var syncPendingOpportunities = await ServiceContext.Instance.ServiceInteractions.AmoRuntime.OpportunityRepo.GetSyncPendingItems();
                        var syncPendingAmoDefaultItems = await ServiceContext.Instance.ServiceInteractions.AmoRuntime.CustomObjectRepo.GetSyncPendingItems();

                        _data = Merge(syncPendingActivities
                            , syncPendingContacts
                            , syncPendingOpportunities
                            , syncPendingAmoDefaultItems);

                        _hasData = _data != null && _data.Any();

                        // The request's fromVersion carries the stored timestamp and everVersion
                        // carries the stored version, together with the merged items.
                        if (_hasData)
                            _reqObj = JObject.FromObject(new
                            {
                                fromVersion = _timestamp,
                                everVersion = _fromVersion,
                                activities = _data
                            });
                        else
                        {
                            _logger.Debug($"{_syncName}::Nothing to upload", "Compose");
                        }

                        _logger.Debug($"{_syncName}::Composition completed", "Compose");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"{_syncName}::Error({ex.GetType()}, {ex.Message}) in composition phase", ex, "Compose");
                    _faulted = true;
                    Crashes.TrackError(ex);
                    return;
                }
            }
        }
        public async override Task Exchange()
        {
            if (ServiceContext.Instance.DisableSyncs)
                return;

            if (_faulted || _cancellationToken.IsCancellationRequested || !_hasData)
                return;

            _logger.Debug($"{_syncName}::Exchange Started", "Exchange");
            try
            {
                var cudlReq = await _server.RequestCudlWrite(_reqObj);
                _requestId = cudlReq.RequestId;

                // Error code 119 or a missing request id is turned into a resync request, then
                // marked as faulted and rethrown by the catch below.
                if (cudlReq.ErrorCode == 119 || string.IsNullOrEmpty(_requestId))
                {
                    throw new RequiresReSyncException($"Cudl write ErrorCode: {cudlReq.ErrorCode} - _requestId: {_requestId}");
                }

                // Polls the write status once a second until Success; any other status, including
                // a null reply, ends the loop and marks the task faulted.
                await Task.Run(async () =>
                {
                    bool completed = false;
                    while (!completed && !_cancellationToken.IsCancellationRequested)
                    {
                        var reqStatus = await _server.GetCudlWriteStatus(cudlReq.RequestId);

                        if ("Success".Equals(reqStatus?.Status))
                        {
                            _logger.Debug($"Success({_requestId})", "Exchange");
                            completed = true;
                        }
                        else if ("Pending".Equals(reqStatus?.Status))
                        {
                            _logger.Debug($"Pending({_requestId})::retry in {1}s", "Exchange");
                            try
                            {
                                await Task.Delay(1 * 1000);
                            }
                            catch (Exception)
                            {

                                //swallow
                            }
                        }
                        else
                        {
                            _logger.Debug($"Abort -- Error({_requestId}) Status({reqStatus?.Status})", "Exchange");
                            _faulted = true;
                            break;
                        }
                    }
                    // Leaving the loop without Success, through cancellation or an error status,
                    // marks the task faulted so Process does not clear pending flags.
                    if (!completed)
                        _faulted = true;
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
                _logger.Error($"{_syncName}::Error({ex.GetType()}) in exchange phase", ex, "Exchange");
                _faulted = true;
                Crashes.TrackError(ex);
                throw;
            }

            _logger.Debug($"{_syncName}::Exchange Completed", "Exchange");
        }

        public async override Task Process()
        {
            if (ServiceContext.Instance.DisableSyncs)
                return;

            if (_faulted || !_hasData)
                return;

            try
            {
                // Every repository receives the full id list, covering activities, contacts,
                // opportunities and custom objects together, because the merged array no longer
                // records which repository each id came from.
                var ids = _data.Select(x => x["id"].ToString()).ToArray();
                await ServiceContext.Instance.ServiceInteractions.RepoFactory.GetActivityItemRepository().MarkPendingSyncsDone(ids);
                await ServiceContext.Instance.ServiceInteractions.AmoRuntime.ContactRepo.UnMarkPending(ids);
                await ServiceContext.Instance.ServiceInteractions.AmoRuntime.OpportunityRepo.UnMarkPending(ids);
                await ServiceContext.Instance.ServiceInteractions.AmoRuntime.CustomObjectRepo.UnMarkPending(ids);
            }
            catch (Exception ex)
            {
                _logger.Error($"{_syncName}::Error({ex.GetType()}) in process phase", ex, "Process");
                Crashes.TrackError(ex);
                // A failure here is rethrown after logging, so the items can stay pending and be
                // included in a later upload.
                throw;
            }

            _logger.Debug($"{_syncName}::Processing Done", "Process");
        }
    }
}
