/*
 * Performs the first sync after login. The constructor puts the tokens on the shared web factory
 * and starts Run. Run fetches sources, tells the server they were added, then polls the user
 * profile until the server reports the database ready. On that response it creates and selects the
 * local user, saves tokens and domain, passes prefetched sources on through PendingOnBoardings and
 * fires AppInitializedWithUser. Any failure before polling ends the run and shows Error; its Retry
 * reruns with the same tokens and its Cancel logs out back to LoginVm.
 */
using System;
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
    public class InitialSyncVm : VmBase
    {
        /// <summary>
        /// Poller created by Run once sources are fetched; a retried Run replaces it with a new
        /// one.
        /// </summary>
        private Sync<MeResponse> _initialMeSync;

        public bool Offline { get; set; }

        public RetryCancelErrorVm Error { get; set; }

        public InitialSyncVm(AuthToken tokens)
        {
            Error = new RetryCancelErrorVm
            {
                CmdCancel = new AppCmd(() =>
                {
                    ServiceContext.Instance.Logout();
                    ServiceContext.Instance.AppViewModel.ContentVm = new LoginVm();
                }),

                CmdRetry = new AppCmd(async () =>
                {
                    // Retry hides and empties the error first, pauses one second, then reruns with
                    // the tokens captured by the constructor.
                    Error.Show = false;
                    Error.Title = null;
                    Error.Message = null;

                    await Task.Delay(1000);
                    // Start INITIAL SYNC

                    Run(tokens);
                })
            };

            Offline = false;
            if (tokens == null) throw new ArgumentNullException(nameof(tokens));
            var authContext = new UserContext.AuthContext();
            authContext.Set(tokens.AccessToken, tokens.RefreshToken, tokens.Expiry);
            // The shared web factory gets the auth context before Run creates any server object.
            ServiceContext.Instance.WebFactory.AuthContext = authContext;
            Run(tokens);
        }

        /// <summary>
        /// Everything inside Task.Run runs on the thread pool, which is why Error is only touched
        /// through the dispatcher.
        /// </summary>
        public async Task Run(AuthToken tokens)
        {
            // Let it RUN IN BACKGROUND
            await Task.Run(async () =>
            {
                var logger = Logger.Create<InitialSyncVm>(this);
                var server = new VelririxServer();
                SourcesResponse sourcesResponse = null;

                try
                {
                    // Both calls must succeed before polling starts; a failure in either lands in
                    // the catches below.
                    sourcesResponse = await CreateDeviceSource(server);
                    await server.InformSourcesAdded();
                }
                catch (BadRequestException bex)
                {
                    logger.Error("BadRequestException exception during initial sync", bex);

                    try
                    {
                        // The error body is parsed as JSON; if parsing throws, the inner catch
                        // shows the generic texts instead.
                        var errJson = JObject.Parse(bex.ResponseData);

                        var dispatcher = ServiceContext.Instance.Dispatcher;
                        dispatcher.InvokeAsync(async () =>
                        {
                            Error.Title = errJson["error_title"]?.ToString() ?? Application.Current.Resources["SvcTxtThereIsProblem"]?.ToString();

                            // Because + binds tighter than ??, the " Code (BadRequest)" suffix is
                            // added only to the fallback text, never to a server-supplied
                            // error_msg.
                            Error.Message = errJson["error_msg"]?.ToString() ?? Application.Current.Resources["SvcTxtErrorDownloading"]?.ToString() + " Code (BadRequest)";
                            Error.Show = true;
                        });
                    }
                    catch (Exception e)
                    {
                        logger.Error("Failed to parse BadRequestException.ResponseData", e);

                        ServiceContext.Instance.Dispatcher.InvokeAsync(async () =>
                        {
                            Error.Title = Application.Current.Resources["SvcTxtThereIsProblem"]?.ToString();

                            Error.Message = Application.Current.Resources["SvcTxtErrorDownloading"]?.ToString() + " Code (BadRequest)";
                            Error.Show = true;
                        });
                    }

                    // No poller is started after a failure; only CmdRetry starts a new run.
                    return;
                }
                catch (Exception ex)
                {
                    logger.Error("Exception during initial sync", ex);

                    ServiceContext.Instance.Dispatcher.InvokeAsync(() =>
                    {
                        Error.Title = Application.Current.Resources["SvcTxtThereIsProblem"]?.ToString();

                        Error.Message = Application.Current.Resources["SvcTxtErrorDownloading"]?.ToString();
                        Error.Show = true;
                    });

                    return;
                }

                // Configured with a five-second interval, server.Me as the call and IsDbReady as
                // the stop condition.
                _initialMeSync = new Sync<MeResponse>(TimeSpan.FromSeconds(5)).Call(server.Me).StopWhen(m => m.IsDbReady).Start(async me =>
                {
                    // Responses that arrive before the database is ready are ignored, so user
                    // setup runs only on a ready response.
                    if (!me.IsDbReady)
                    {
                        return;
                    }

                    logger.Info("DB is ready for download!");

                    var svcCtx = ServiceContext.Instance;

                    RemoteSearchResponse.UserData userdata = null;
                    try
                    {
                        logger.Info("Fetching user-details");
                        userdata = await server.UserDetails(me.Username);
                    }
                    catch (Exception)
                    {
                        // If user details can't be fetched, the username stands in as first name
                        // with an empty last name, so user creation still proceeds.
                        userdata = new RemoteSearchResponse.UserData { Details = new RemoteSearchResponse.UserDetails { FirstName = me.Username, LastName = string.Empty } };
                    }

                    logger.Info("Creating user");
                    // me.AllEmails must hold at least one address; First throws on an empty
                    // sequence.
                    svcCtx.CreateUser(me.UUID, me.Username, me.AllEmails.First(), userdata.Details.FirstName, userdata.Details.LastName);

                    logger.Info("Changing user context");
                    // The context is switched here, before svcCtx.User is read below.
                    svcCtx.SetUserContext(me.UUID);
                    var userCtx = svcCtx.User;

                    var sourceToUse = sourcesResponse?.GetCrmSource();
                    // Sources are handed on only when the CRM source carries a non-empty JObject
                    // of field metadata; OnBoardVm then reuses them instead of fetching again.
                    if (sourceToUse?.FieldMetadataRaw != null && sourceToUse.FieldMetadataRaw is JObject objectSetup && objectSetup.HasValues)
                    {
                        userCtx.PendingOnBoardings.PreFetchedSources = sourcesResponse;
                    }

                    userCtx.AuthInfo.Set(tokens.AccessToken, tokens.RefreshToken, tokens.Expiry);
                    // Save user authentications
                    userCtx.SaveAuth();
                    // Save velririx domain info
                    userCtx.SaveDomain(ServiceContext.Instance.Domain);
                    logger.Info("Saved user context");

                    // Fired last, after the user, tokens and domain are saved.
                    ServiceContext.Instance.StateManager.Fire(StateManager.Triggers.AppInitializedWithUser);
                });
            });
        }

        /// <summary>
        /// Fetches all sources with no last-updated value and returns the server response as is; a
        /// null Sources list is tolerated.
        /// </summary>
        private async Task<SourcesResponse> CreateDeviceSource(VelririxServer server)
        {
            var svcCtx = ServiceContext.Instance;

            // Now move to masters of onboarding
            var sources = await server.GetSources(null /* Don't pass since we have nothing in db */);
            var sourcesList = sources?.Sources;

            var deviceId    = svcCtx.DeviceInfoProvider.DeviceInfo.Uuid;

            if (sourcesList != null)
            {
                sourcesList.Any(s => s.IsDevice()
                              && deviceId.Equals(s.DeviceId, StringComparison.CurrentCultureIgnoreCase));
            }

            return sources;
        }
    }
}
