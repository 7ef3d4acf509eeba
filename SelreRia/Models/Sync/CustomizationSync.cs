/*
 * Downloads the user's customizations as a raw string and saves them. The action store is
 * refreshed and a Customization event is raised only when the save reports a change. Compose only
 * sets up the user context, and a null download marks the task faulted so Process does nothing.
 */
using Microsoft.AppCenter.Crashes;
using Shared;
using System;
using System.Threading.Tasks;
using SelreRia.Utilities;

namespace SelreRia.Models.Sync
{
    public class CustomizationSync : SyncTaskBase
    {
        /// <summary>
        /// Raw customization payload from the server; null means nothing is applied.
        /// </summary>
        string _customizations;

        public CustomizationSync()
        {
            _logger = SelreRia.Utilities.Logger.Create<CustomizationSync>(this);
            _syncName = "CustomizationSync";
            _lockOwnershipTag = "SyncTask:CustomizationSync";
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
                _customizations = await _server.GetCustomizations();

                if (_customizations == null)
                    _faulted = true;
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
            if (_faulted || _cancellationToken.IsCancellationRequested || _customizations == null)
                return;

            _logger.Debug($"{_syncName}::Processing Data", "Process");

            try
            {
                bool modified = false;
                await Task.Run(() =>
                {
                    // SaveCustomizations runs on the thread pool and returns whether the stored
                    // customizations changed, which decides the refresh below.
                    modified = _user.SaveCustomizations(_customizations);
                });

                if (modified)
                {
                    // The "actions" customization is read back and pushed into the custom actions
                    // store before listeners are told about the change.
                    ServiceContext.Instance.ServiceInteractions.CustomActionsStore.Update(ServiceContext.Instance.User.Customizations.GetCustomization<Newtonsoft.Json.Linq.JObject>("actions"));
                    ServiceContext.Instance.EventBus.NotifyEvent(new AppSyncEventData(AppSyncEventData.UpdateType.Customization));
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"{_syncName}::Error Processing", ex, "Process");
                throw;
            }

            _logger.Debug($"{_syncName}::Process completed", "Process");
        }
    }
}
