/*
 * Downloads the user's sources and, when the CRM source includes field metadata, parses and saves
 * that metadata first. It then saves the source list with its metadata stripped and re-initializes
 * the sources provider. Compose records the stored metadata's last-updated value and sends it with
 * the request, and an empty source list makes Process skip the run. Metadata and Sources events
 * are raised only when a change is detected.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared;
using System;
using System.Linq;
using System.Threading.Tasks;
using Shared.Metadata.Salesforce;
using Shared.Metadata.EvleVex;

namespace SelreRia.Models.Sync
{
    public class SourcesSync : SyncTaskBase
    {
        string _lastUpdated;
        SourcesResponse _sources; 

        public SourcesSync()
        {
            _logger = SelreRia.Utilities.Logger.Create<SourcesSync>(this);
            _syncName = "SourcesSync";
            _lockOwnershipTag = "SyncTask:SourcesSync";
        }

        public async override Task Compose()
        {
            SetupUserCtx();

            // Null when the user has no stored metadata; it is passed as is to GetSources.
            _lastUpdated = _user?.Metadata?.LastUpdated;
        }

        public async override Task Exchange()
        {
            if (_faulted || _cancellationToken.IsCancellationRequested)
                return;


            _logger.Debug($"{_syncName}::Exchange Started", "Exchange");

            try
            {
                _sources = await _server.GetSources(_lastUpdated);

                // No sources or an empty list is treated as no update, so Process returns without
                // touching stored sources.
                if (_sources?.Sources == null || _sources.Sources.Count == 0)
                    _sources = null;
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
                Crashes.TrackError(ex);
                throw;
            }

            _logger.Debug($"{_syncName}::Exchange Completed", "Exchange");
        }

        public async override Task Process()
        {
            if (_faulted || _cancellationToken.IsCancellationRequested || _sources == null)
                return;


            _logger.Debug($"{_syncName}::Processing Data", "Process");
            
            try
            {
                var crmSource = _sources?.GetCrmSource();
                if (crmSource?.FieldMetadataRaw != null)
                {
                    // Metadata that is not a JSON object is ignored; an empty object counts as
                    // unchanged and goes to the "up to date" branch.
                    var metadata = crmSource.FieldMetadataRaw as JObject;
                    if (metadata != null)
                    {
                        if (metadata.HasValues)
                        {
                            _logger.Info("Metadata changed. Parsing...", "Process");


                            if (crmSource.IsSalesforce())
                            {
                                var setup = new JObject();
                                // "$Setup" is moved out before the objects are serialized. Because
                                // metadata and FieldMetadataRaw are the same object, the removal
                                // also drops it from the "objects" entry below.
                                if (metadata.ContainsKey("$Setup"))
                                {
                                    setup = metadata["$Setup"] as JObject;
                                    metadata.Remove("$Setup");
                                }
                                var sfMetadata = JsonConvert.DeserializeObject<SfMetadata>((new JObject { ["objects"] = crmSource.FieldMetadataRaw as JObject, ["setup"] = setup, ["lastUpdated"] = _sources.LastUpdated }).ToString());


                                _user.SaveMetadata(sfMetadata.ToAppMetadata()); // We can just store the raw as well.
                                _logger.Info("Metadata saved for user", "Process");
                            }
                            else
                            {
                                var velririxMetadata = new VelririxMetadata
                                {
                                    Objects = JObject.FromObject(crmSource.FieldMetadataRaw).ToObject<System.Collections.Generic.Dictionary<string, VelririxMetadataObject>>(),
                                    LastUpdated = _sources.LastUpdated
                                };

                                _user.SaveMetadata(velririxMetadata.ToAppMetadata()); // We can just store the raw as well.
                                _logger.Info("Metadata saved for user", "Process");
                            }
                            // The metadata is reloaded only after the save, so listeners to the
                            // Metadata event see the new metadata.
                            ServiceContext.Instance.ServiceInteractions.ReloadMetadata();
                            ServiceContext.Instance.EventBus.NotifyEvent(new AppSyncEventData(AppSyncEventData.UpdateType.Metadata));
                            _logger.Info("Metadata saved for user", "Process");
                        }
                        else
                        {
                            _logger.Info("Metadata is up to date. Skipping for now", "Process");
                        }
                    }


                }

                _logger.Info("Saving Sources for user...", "Process");
                var newSources = _sources.Sources.ToArray();
                // Field metadata is cleared from each source before saving, since it has already
                // been handled above and is not stored with the sources.
                foreach(var x in newSources)
                    x.FieldMetadataRaw = null;
                
                var oldSources = _user.Sources;

                var isModified = false;
                if (oldSources == null || oldSources.Length != newSources.Length)
                {
                    isModified = true;
                }
                else if(oldSources.Any(oldSource => !newSources.Any(newSource => newSource.SourceType == oldSource.SourceType && newSource.Id == oldSource.Id)))
                {
                    isModified = true;
                }
                
                // Sources are saved and the provider re-initialized in every case; only the
                // Sources event depends on isModified.
                _user.SaveSources(newSources);
                _logger.Info("Sources saved", "Process");

                ServiceContext.Instance.SourcesProvider.Init();
                if (isModified)
                {
                    _logger.Info("Sources modified.", "Process");
                    ServiceContext.Instance.EventBus.NotifyEvent(new AppSyncEventData(AppSyncEventData.UpdateType.Sources));
                }
                else
                {
                    _logger.Info("Sources not modified. No Save!", "Process");
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"{_syncName}::Error processing", ex, "Process");
                Crashes.TrackError(ex);
                throw;
            }

            _logger.Debug($"{_syncName}::Process completed", "Process");
        }
    }
}
