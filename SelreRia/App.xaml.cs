/*
 * Starts the desktop process and allows one running instance per Windows user. A second launch
 * starts no UI: it reads the protocol URL it was opened with, posts it to the local HTTP bridge
 * that the first instance's ServiceContext.Initialize starts, and exits. A first launch hands
 * installer arguments to Squirrel, which may end the process. It then starts crash reporting, a
 * background update task and culture loading. Finally it creates the ServiceContext singleton and
 * fires AppStarted into its state machine, while OnExit cancels the update task and shuts the
 * context down.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SelreRia.Utilities;
using static SelreRia.Models.StateManager;
using SquirrelEventHandler = ServiceBridge.InstallerController.SquirrelEventHandler;
using SquirrelUpdater = ServiceBridge.InstallerController.SquirrelUpdater;

namespace SelreRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held for the life of the process. The constructor below takes initial ownership, so
        /// while this instance runs, any later launch by the same user finds the mutex already
        /// created.
        /// </summary>
        private Mutex _singleInstanceMutex;
        private const string APP_GUID = "46E0B863-6943-4B54-87D0-A0C84CC04CC0";
        /// <summary>
        /// Update location passed to both the installer event handler and the background updater,
        /// so both read the same feed.
        /// </summary>
        private const string updateSource = "file:\\\\C:\\Users\\Public\\Downloads\\Velririx\\Update";
        /// <summary>
        /// Cancelled in OnExit to stop the background update task started during startup.
        /// </summary>
        private CancellationTokenSource autoUpdateAbort;
        private Task _autoUpdateTask;

        protected override async void OnStartup(StartupEventArgs e)
        {
            // Initialize app logger
            SelreRia.Utilities.Logger.Init("Service", "service");

            var logger = Logger.Create(this);
            // The name joins the app GUID with the user name, so instances are limited per Windows
            // user rather than per machine. The out value is the mutex's createdNew flag: false
            // means another process of this user already holds it.
            _singleInstanceMutex = new Mutex(true, $"{APP_GUID}{Environment.UserName}", out var dupAppInstance);

            if (!dupAppInstance)
            {
                logger.Debug("(Secondary Instance) Performing argument handling.");
                
                logger.Debug($"Argument handling: ");

                // The URL the process was launched with when it came through the registered
                // protocol handler; empty on a normal start, which takes the default navigation
                // below.
                var url = ProtocolUtils.GetUrl();

                var client = new HttpClient();
                if (!string.IsNullOrEmpty(url))
                {
                    if (ProtocolUtils.IsLogin(url))
                    {
                        var qparms = ProtocolUtils.GetQueryParams(url);

                        var domain = qparms["domain"];
                        var version = qparms["version"];

                        // The version is kept only if it parses to 1 or 2. For example, version=2
                        // forwards 2, while version=5, a non-number or a missing value forwards
                        // DefaultAuthVersion.
                        var parms = new JObject
                        {
                            ["domain"] = domain,
                            ["version"] = !string.IsNullOrEmpty(version) && int.TryParse(version, out var ver) && ver >= 1 && ver <= 2 ? ver : ServiceContext.DefaultAuthVersion
                        };

                        await client.PostAsync("http://localhost:9000/api/ext/navigate/login", new StringContent(parms.ToString(), Encoding.UTF8, "application/json"));
                    }
                    else if (ProtocolUtils.IsAuthCallback(url))
                    {
                        // Keys absent from the query come back null from the collection and are
                        // sent as JSON nulls, so a callback carrying only error and
                        // error_description still reaches the running instance.
                        var qparms = ProtocolUtils.GetQueryParams(url);

                        var code = qparms["code"];
                        var error = qparms["error"];
                        var errorDesc = qparms["error_description"];

                        var parms = new JObject
                        {
                            ["accessCode"] = code,
                            ["errorCode"] = error,
                            ["errorDescription"]= errorDesc,
                        };

                        await client.PostAsync("http://localhost:9000/api/ext/auth", new StringContent(parms.ToString(), Encoding.UTF8, "application/json"));

                    }
                    else if (ProtocolUtils.IsAssistant(url))
                    {
                        await client.PostAsync("http://localhost:9000/api/ext/navigate/assistant", new StringContent(string.Empty));
                    }
                    else
                    {
                        // Unrecognised protocol URLs fall back to the same default navigation as a
                        // plain relaunch.
                        await client.PostAsync("http://localhost:9000/api/ext/navigate/default", new StringContent(string.Empty));
                    }
                }
                else
                {
                    await client.PostAsync("http://localhost:9000/api/ext/navigate/default", new StringContent(string.Empty));
                }

                // Terminate this application, so the other instance can be focused.
                Environment.Exit(0);
                return;
            }

            // Handle installer events, if a squirrel install is happening
            // NOTE the update server must point to the parent htdocs folder if using versioning
            if (e.Args.Length > 0)
            {
                // Pass these arguments to squirrel to execute
                var args = SquirrelUtils.GetArgs();

                // When the installer arguments are blank or map to Undefined, startup continues as
                // a normal launch.
                if (!string.IsNullOrWhiteSpace(args))
                {
                    var action = SquirrelUtils.GetAction(args);

                    if (!SquirrelActions.Undefined.Equals(action))
                    {
                        //Ignore version number - for now...
                        var squirrelEventHandler = new SquirrelEventHandler(args);

                        // A true result means the installer event was handled and the UI must not
                        // start. False falls through to normal startup.
                        if (squirrelEventHandler.SquirrelExecute(updateSource))
                        {
                            Environment.Exit(0);
                            return;
                        }
                    }
                }
            }

            logger.Info("================================================================");
            logger.Info("SelreRia is starting up...");

            logger.Info("Environment = Production");
            logger.Info("App version = 1.4.1059");

            logger.Info("Enabling App Center crash Capture");
            // Reporting starts enabled here. Once user settings are loaded, ServiceContext
            // switches App Center on or off from the SEND_CRASH_REPORTS setting.
            AppCenter.Start(ServiceConfig.MyAppCenterClientId, typeof(Analytics), typeof(Crashes));
            await Crashes.SetEnabledAsync(true);

            logger.Info("Checking for available updates...");
            autoUpdateAbort = new CancellationTokenSource();
            SquirrelUpdater squirrelUpdater = new SquirrelUpdater(updateSource);
            // CreateUpdateThread returns a task that is started explicitly on the next line. Its
            // token comes from autoUpdateAbort so OnExit can stop it.
            _autoUpdateTask = squirrelUpdater.CreateUpdateThread(autoUpdateAbort.Token);
            _autoUpdateTask.Start();

            logger.Info("SelreRia is starting up");

            var currentUiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            logger.Info($"Setting Culture = {currentUiCulture}");

            var currentDir = Directory.GetCurrentDirectory();
            logger.Info($"CWD = {currentDir}");

            // Uses the OS UI culture for now. ServiceContext.Initialize reloads with the saved
            // SETTINGS_UI_CULTURE value when one is stored.
            LocalizedResources.LanguageManager.Instance.LoadCultureOrDefault(currentUiCulture);

            // Start service context
            // Note: this creates a singleton instance and kicks off the app state
            // machine.
            ServiceContext.Create().StateManager.Fire(Triggers.AppStarted);

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Create(this).Info("SelreRia is exiting");
            // The update task is cancelled before the context shuts down. Shutdown itself ignores
            // repeat calls.
            autoUpdateAbort.Cancel();
            ServiceContext.Instance.Shutdown();

            base.OnExit(e);
        }
    }
}
