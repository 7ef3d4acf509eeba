/*
 * Downloads a signed-in user's data in three phases: sources and metadata, customizations, then
 * the content database. Each phase runs only when the matching PendingOnBoardings flag is set.
 * Onboarding finishes by checking that the content database has a current user, then fires
 * OnBoarded. Start is queued on the dispatcher at background priority; when the server reports
 * offline it requeues itself after thirty seconds. The stage variable tracks the last step
 * entered, so any failure is sent to Crashes with a task group and numeric code and shown through
 * Error, whose Retry queues Start again. Sources prefetched by InitialSyncVm are reused when
 * present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Metadata.Salesforce;
using Shared.Metadata.EvleVex;
using NorvoRo;
using SelreRia.Db.Contexts;
using SelreRia.Models;
using SelreRia.Utilities;

namespace SelreRia.ViewModels
{
    public class OnBoardVm : VmBase
    {
        private readonly Logger _logger;
        /// <summary>
        /// Holds the sources being processed, either prefetched or freshly fetched; both saving
        /// steps in Start use it.
        /// </summary>
        private SourcesResponse _sources;
        private bool _offline;

        public bool Offline
        {
            get => _offline;
            set
            {
                if (value == _offline) return;
                _offline = value;
                OnPropertyChanged();
            }
        }

        public RetryCancelErrorVm Error { get; set; }

        public OnBoardVm()
        {
            var svc = ServiceContext.Instance;
            _logger = Logger.Create<OnBoardVm>(this);

            Error = new RetryCancelErrorVm
            {
                CmdCancel = new AppCmd(() =>
                {
                    ServiceContext.Instance.Logout();
                }),

                CmdRetry = new AppCmd(async () =>
                {
                    Error.Show = false;
                    Error.Title = null;
                    Error.Message = null;

                    // Retry clears the error and queues a fresh Start, which re-checks the pending
                    // flags.
                    svc.Dispatcher.InvokeAsync(Start, DispatcherPriority.Background);
                })
            };

            // Queued rather than called, so the constructor returns before any onboarding work
            // begins.
            svc.Dispatcher.InvokeAsync(Start, DispatcherPriority.Background);
        }

        /// <summary>
        /// Async void matches the Action overload of InvokeAsync, so callers can't await it; the
        /// outcome is reported only through the OnBoarded trigger or Error. Awaits resume on the
        /// dispatcher's synchronization context, which is why Error can be set directly in the
        /// catch.
        /// </summary>
        public async void Start()
        {
            var user = ServiceContext.Instance.User;
            var server = new VelririxServer();
            var pendingItems = user.PendingOnBoardings;
            // Stays Unknown, code 0, until a phase begins; each step below advances it before its
            // work can fail.
            var stage = OnBoardingStage.Unknown;

            Offline = !server.Online();
            if (_offline)
            {
                _logger.Info("Probably offline. Re-try on-boarding in 30 secs.");
                // Fire-and-forget timer: Start returns now, and after 30000 ms a new Start is
                // queued on the dispatcher.
                _ = Task.Run(async () =>
                 {
                     await Task.Delay(30000);
                     _logger.Info("Will re-attempt on-boarding");
                     ServiceContext.Instance.Dispatcher.InvokeAsync(Start, DispatcherPriority.Background);
                 });
                return;
            }

            try
            {
                #region Sources

                _logger.Info("Metadata Task started");

                if (pendingItems.Metadata)
                {
                    stage = OnBoardingStage.SourcesDownload;

                    try
                    {
                        // Set by InitialSyncVm when its sources carried metadata; null otherwise,
                        // which triggers a fetch.
                        _sources = pendingItems.PreFetchedSources;

                        if (_sources == null)
                        {
                            _logger.Info("Fetching metadata info via sources");

                            // Passes the stored metadata timestamp, or null when no metadata is
                            // saved yet.
                            var response = await server.GetSources(user.Metadata?.LastUpdated);
                            _sources = response;
                        }
                        else
                        {
                            _logger.Info("Using pre-fetched metadata");
                        }

                        var sourceToUse = _sources?.GetCrmSource();
                        // Metadata is parsed only when the CRM source holds a JObject; an empty
                        // object is logged as up to date and leaves the stored metadata as is.
                        if (sourceToUse?.FieldMetadataRaw != null &&
                            sourceToUse.FieldMetadataRaw is JObject objectSetup)
                        {
                            if (objectSetup.HasValues)
                            {
                                stage = OnBoardingStage.SourcesSaveMetadata;

                                _logger.Info("Metadata changed. Parsing...");
                                if (sourceToUse.IsSalesforce())
                                {
                                    SharedConstants.SetSource("salesforce");

                                    var setupJObj = new JObject();
                                    // objectSetup is the same instance as FieldMetadataRaw, so
                                    // removing "$Setup" here also removes it from the objects
                                    // passed below; for {"$Setup":{…},"Account":{…}}, setup gets
                                    // the inner $Setup object and objects keeps only Account.
                                    if (objectSetup.ContainsKey("$Setup"))
                                    {
                                        setupJObj = objectSetup["$Setup"] as JObject;
                                        objectSetup.Remove("$Setup");
                                    }

                                    var obj = new { setup = setupJObj, objects = sourceToUse.FieldMetadataRaw, lastupdated = _sources.LastUpdated };

                                    // The anonymous object round-trips through JSON so that
                                    // SfMetadata's own deserialization reads the setup, objects
                                    // and lastupdated parts.
                                    var sfMetadata = JsonConvert.DeserializeObject<SfMetadata>(JObject.FromObject(obj).ToString());
                                    user.SaveMetadata(sfMetadata.ToAppMetadata());

                                    _logger.Info("Metadata saved for user");
                                }
                                else
                                {
                                    SharedConstants.SetSource("evlevex");

                                    // Other sources map each key of the field metadata to a
                                    // VelririxMetadataObject.
                                    var meta = new VelririxMetadata
                                    {
                                        Objects = JObject.FromObject(sourceToUse.FieldMetadataRaw)
                                            .ToObject<Dictionary<string, VelririxMetadataObject>>(),
                                        LastUpdated = _sources.LastUpdated
                                    };

                                    user.SaveMetadata(meta.ToAppMetadata());
                                    _logger.Info("Metadata saved for user");
                                }

                                // Metadata is already stored, so it is stripped from every source
                                // before the sources are saved.
                                foreach (var source in _sources.Sources)
                                {
                                    source.FieldMetadataRaw = null;
                                }
                                stage = OnBoardingStage.SourceSave;

                                // Save sources
                                user.SaveSources(_sources.Sources.ToArray());

                                _logger.Info("Sources saved for user");
                            }
                            else
                            {
                                _logger.Info("Metadata is up to date. Skipping for now");
                            }
                        }

                        // Runs whether or not metadata was parsed, so sources are stored even when
                        // metadata is unchanged or absent.
                        stage = OnBoardingStage.SourceSave;
                        var sources = _sources?.Sources;
                        if (sources != null && sources.Any())
                        {
                            _logger.Info("Saving Sources for user...");

                            foreach (var source in sources)
                            {
                                // We don't WANT metadata here
                                source.FieldMetadataRaw = null;
                            }

                            user.SaveSources(sources.ToArray());
                            _logger.Info("Sources saved for user");
                        }

                        // Cleared only after the phase succeeds; after a failure the prefetched
                        // sources stay, and a retry reuses them.
                        pendingItems.PreFetchedSources = null;
                    }
                    catch (Exception sourcesEx)
                    {
                        _logger.Error("Error saving sources / metadata", sourcesEx);
                        // Rethrown so the outer catch reports the stage reached.
                        throw;
                    }
                }
                else
                {
                    _logger.Info("Metadata already downloaded. Skipping for now.");
                    await Task.Delay(100);
                }

                #endregion

                #region Customizations

                _logger.Info("Starting Fetching Customizations");
                if (pendingItems.Customizations)
                {
                    stage = OnBoardingStage.CustomizationsDownload;

                    try
                    {
                        _logger.Info("Fetching Customizations");
                        // A failure here leaves stage at CustomizationsDownload (300); a failing
                        // save reports CustomizationsSave (301).
                        var customizations = await server.GetCustomizations();

                        stage = OnBoardingStage.CustomizationsSave;

                        user.SaveCustomizations(customizations);
                        _logger.Info("Customizations saved for user");
                    }
                    catch (Exception customizationsEx)
                    {
                        _logger.Error("Error saving customizations", customizationsEx);
                        throw;
                    }
                }
                else
                {
                    _logger.Info("Customizations already downloaded. Skipping for now.");
                    await Task.Delay(100);
                }

                #endregion

                #region Content DB

                if (pendingItems.Database)
                {
                    stage = OnBoardingStage.DbFetchUri;
                    // Starts empty so the catch can tell whether a zip path was ever assigned.
                    var zipFile = string.Empty;

                    try
                    {
                        _logger.Info("DB Download Task started");

                        var uriResponse = await server.FetchDatabaseUri();

                        var fileName = Path.GetFileName(uriResponse.Url);

                        stage = OnBoardingStage.DbDownload;
                        // The archive is written to content.zip in the user's data folder.
                        zipFile = Path.Combine(user.DataFolder, "content.zip");
                        await server.DownloadDatabase(uriResponse, zipFile);
                        _logger.Info("DB Download Completed");

                        stage = OnBoardingStage.DbFetchHash;
                        var md5Response = await server.FetchDatabaseMd5();

                        stage = OnBoardingStage.DbVerifyHash;
                        // Hex digests are compared case-insensitively, so "ABC1…" and "abc1…"
                        // match; a mismatch throws with stage DbVerifyHash, code 103.
                        if (!string.Equals(FileUtils.GetMd5Hash(zipFile), md5Response.Md5, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _logger.Debug("Downloaded zip file hash doesn't match");
                            throw new InvalidDataException("Downloaded zip file hash doesn't match");
                        }

                        _logger.Info("Downloaded zip file hash check successful");

                        stage = OnBoardingStage.DbSave;

                        // Existing content is cleared before the new archive is saved.
                        user.ClearContentData();
                        user.SaveContentData(zipFile);

                        _logger.Info("Updated User Context");
                    }
                    catch (Exception contentEx)
                    {
                        _logger.Error("Error saving content", contentEx);

                        // The downloaded zip is removed after any failure once its path is set;
                        // the log line appears only when DeleteFile reports success.
                        if (!string.IsNullOrWhiteSpace(zipFile) && user.DeleteFile(zipFile, 120))
                        {
                            _logger.Info("Downloaded zip file is deleted");
                        }

                        // Clearing is best effort: its own failure is swallowed so the original
                        // exception is the one rethrown.
                        try
                        {
                            user.ClearContentData();
                            _logger.Info("User Content data is cleared");
                        }
                        catch
                        {
                        }

                        throw;
                    }
                }
                else
                {
                    _logger.Info("DB already downloaded. Skipping for now.");
                    await Task.Delay(100);
                }

                #endregion

                // The user is handed to the web factory only after every pending phase has
                // succeeded.
                ServiceContext.Instance.WebFactory.User = user;

                stage = OnBoardingStage.DbVerifyCurrentUser;
                // A missing current user fails with stage DbVerifyCurrentUser, code 105.
                await EnsureUserExistsInDb();

                _logger.Info("On-boarding completed");
                ServiceContext.Instance.StateManager.Fire(StateManager.Triggers.OnBoarded);
            }
            catch (Exception ex)
            {
                _logger.Error($"On-boarding failed, exception=({ex.GetType()}.{ex.Message})", ex);

                // Stages not listed, Unknown and DbVerifyCurrentUser, report the group "Unknown";
                // for example, a hash mismatch reports task Database, stage DbVerifyHash, code
                // 103.
                var stepGroup = "Unknown";
                switch (stage)
                {
                    case OnBoardingStage.DbFetchUri:
                    case OnBoardingStage.DbDownload:
                    case OnBoardingStage.DbFetchHash:
                    case OnBoardingStage.DbVerifyHash:
                    case OnBoardingStage.DbSave:
                        stepGroup = "Database";
                        break;
                    case OnBoardingStage.SourcesDownload:
                    case OnBoardingStage.SourcesSaveMetadata:
                    case OnBoardingStage.SourceSave:
                        stepGroup = "Sources";
                        break;
                    case OnBoardingStage.CustomizationsDownload:
                    case OnBoardingStage.CustomizationsSave:
                        stepGroup = "Customizations";
                        break;
                }

                var data = new Dictionary<string, string>
                {
                    { "task", stepGroup },
                    { "stage", stage.ToString() },
                    { "code", ((int)stage).ToString() }
                };

                // Let it crash with properties
                Crashes.TrackError(ex, data);
                Error.Title = Application.Current.Resources["SvcTxtThereIsProblem"]?.ToString();
                // The user sees the numeric stage code, for example "… Code (202)" when saving
                // sources failed.
                Error.Message = Application.Current.Resources["SvcTxtErrorDownloading"]?.ToString() +
                                $" Code ({((int)stage)})";
                Error.Show = true;
            }
        }

        /// <summary>
        /// Queries the content database on the thread pool and throws unless some ZSALESFORCEUSER
        /// row has ZISCURRENTUSER equal to 1.
        /// </summary>
        private async Task EnsureUserExistsInDb()
        {
            await Task.Run(async () =>
            {
                using (var ctx = new ContentDbContext())
                {
                    if (!ctx.ZSALESFORCEUSER.Any(x => x.ZISCURRENTUSER == 1))
                    {
                        throw new Exception("No current user in db");
                    }
                }
            });
        }

        /// <summary>
        /// The hundreds digit groups stages by phase: 1xx database, 2xx sources, 3xx
        /// customizations; these numbers reach both the crash reports and the error text.
        /// </summary>
        private enum OnBoardingStage
        {
            Unknown = 0,
            DbFetchUri = 100,
            DbDownload = 101,
            DbFetchHash = 102,
            DbVerifyHash = 103,
            DbSave = 104,
            DbVerifyCurrentUser = 105,
            SourcesDownload = 200,
            SourcesSaveMetadata = 201,
            SourceSave = 202,
            CustomizationsDownload = 300,
            CustomizationsSave = 301
        }
    }
}
