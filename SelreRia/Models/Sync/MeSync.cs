/*
 * Calls the server's Me endpoint to check that the session returns a user with a UUID. Exchange
 * marks the task faulted and throws if the reply is null or has no UUID. Cancellation only sets
 * the fault flag. Process uses the response only as a guard and does no other work.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;

namespace SelreRia.Models.Sync
{   
    public class MeSync : SyncTaskBase
    {
        MeResponse _meData;

        public MeSync()
        {
            _logger = SelreRia.Utilities.Logger.Create<MeSync>(this);
            _syncName = "MySync";
            _lockOwnershipTag = "SyncTask:MeSync";

        }
        public async override Task Compose()
        {
            SetupUserCtx();
        }
        
        public async override Task Exchange()
        {
            if (_faulted || _cancellationToken.IsCancellationRequested)
                return;

            _logger.Debug($"{_syncName}::Exchange Started", "Exchange");
            try
            {
                _meData = await _server.Me();
                // The exception thrown here is caught by the general handler below, which logs it
                // and rethrows it to the caller.
                if(_meData == null || string.IsNullOrEmpty(_meData.UUID))
                {
                    _faulted = true;
                    throw new Exception("Invalid Me Response. Empty or no UUID");
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                _faulted = true;
            }
            catch (OperationCanceledException)
            {
                _faulted = true;
            }
            catch (RequiresReSyncException ex)
            {
                _logger.Info($"Resync Required. Aborting {ex.Message}", "Exchange");
                _faulted = true;
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error($"{_syncName}::Error in exchange phase", ex, "Exchange");
                _faulted = true;
                throw;
            }
            
            _logger.Debug($"{_syncName}::Exchange Completed", "Exchange");
        }

        public async override Task Process()
        {
            if (_faulted || _cancellationToken.IsCancellationRequested || _meData == null)
                return;

            _logger.Debug($"{_syncName}::Processing Data", "Process");

            await Task.Delay(0); //This is a No-Op

            _logger.Debug($"{_syncName}::Process completed", "Process");
        }
    }
}
