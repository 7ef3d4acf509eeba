/*
 * Holds app-wide state and drives the user session through a state machine whose handlers are
 * registered before anything fires. Create builds the single instance, and the constructor sets
 * directories, the event bus, the main view model and any domain and auth version carried by a
 * login protocol URL. Entering AppInitialize runs Initialize, which builds the stores, tray icon,
 * web and device providers, HTTP bridge and OutlookLink, then fires a no-user or with-user trigger
 * depending on the stored active user. Later state handlers swap the main view model, rebuild
 * ServiceInteractions and the client, and start or stop SyncManager, while Logout, Shutdown and
 * RestartClient tear down or rebuild the same pieces.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.Models;
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using SelreRia.Db.Contexts;
using static SelreRia.Db.DbHelper;
using SelreRia.Models;
using SelreRia.Models.Sync;
using SelreRia.Utilities;
using SelreRia.Views;
using static SelreRia.Models.StateManager;
using Logger = SelreRia.Utilities.Logger;

namespace SelreRia
{
    /// <summary>
    /// Global application state
    /// </summary>
    public class ServiceContext
    {
        /// <summary>
        /// Auth version used whenever no valid value of 1 or 2 is supplied. App also reads it when
        /// forwarding login requests from a second launch.
        /// </summary>
        public static readonly int DefaultAuthVersion = 1;

        /// <summary>
        /// Application singleton instance
        /// </summary>
        public static ServiceContext Instance { get; private set; }

        /// <summary>
        /// Set by the constructor from the install directory name, so it stays null until Create
        /// runs.
        /// </summary>
        public static string Version = null;

        private readonly Logger _logger;
        /// <summary>
        /// Client rebuilt on the UI thread whenever ServiceInteractions is recreated. It is set to
        /// null during onboarding, re-auth and restart teardown.
        /// </summary>
        private Velririx.SyriVex _client;
        private ServiceBridge.HttpBridge _httpBridge;
        /// <summary>
        /// Makes Shutdown run once; later calls return immediately.
        /// </summary>
        private bool _shutdown;

        /// <summary>
        /// Create the singleton instance
        /// </summary>
        public static ServiceContext Create()
        {
            // Throws on a second call, so Instance is created once per process.
            if (Instance != null)
            {
                throw new InvalidOperationException("Service context already exists");
            }

            Instance = new ServiceContext();
            return Instance;
        }

        private ServiceContext()
        {
            _logger = Logger.Create(this);
            _logger.Info("Creating service context");

            AuthVersion = DefaultAuthVersion;

            AppDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Takes the text after the last hyphen of the install directory. A directory ending in
            // app-1.4.1059 yields 1.4.1059, and a path with no hyphen yields the whole path.
            Version = AppDirectory.Split('-').Last();
            DataDirectory = Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    "Velririx",
                                    "Data");

            // Captures the WPF dispatcher, so the constructor must run where Application.Current
            // already exists.
            Dispatcher = System.Windows.Application.Current.Dispatcher;


            _logger.Info($"AppDirectory = {AppDirectory}");
            _logger.Info($"DataDirectory = {DataDirectory}");

            // Handlers are registered here, before Create returns, so the AppStarted trigger that
            // App fires on the returned instance finds them in place.
            StateManager = new StateManager();
            InitializeStateMachine();

            EventBus = new EventBus();
            // Settings changes and navigation requests published on the bus reach OnAppEvent.
            EventBus.Subscribe(Observer.Create<AppEventData>(OnAppEvent));

            AppViewModel = new ViewModels.MainVm()
            {
                ContentVm = new ViewModels.LoadingVm()
            };

            // Parses the login URL the same way as App's second-launch path. The domain is copied,
            // and the version is accepted only when it parses to 1 or 2, else DefaultAuthVersion
            // is used.
            var url = ProtocolUtils.GetUrl();

            if (!string.IsNullOrEmpty(url) && ProtocolUtils.IsLogin(url))
            {
                NameValueCollection qparms = ProtocolUtils.GetQueryParams(url);

                this.Domain = qparms["domain"];

                var version = qparms["version"];
                if (!string.IsNullOrEmpty(version) && int.TryParse(version, out var ver) && ver >= 1 && ver <= 2)
                {
                    this.AuthVersion = ver;
                }
                else
                {
                    this.AuthVersion = DefaultAuthVersion;
                }
            }

            // Launching with -nosync sets DisableSyncs for the life of the context; nothing here
            // resets it.
            if (Environment.GetCommandLineArgs().Any(x => x == "-nosync"))
            {
                DisableSyncs = true;
            }
        }

        /// <summary>
        /// Handles two kinds of bus events. A SEND_CRASH_REPORTS settings change re-reads the
        /// stored value to switch App Center, and a navigate event shows the window only while no
        /// user is signed in.
        /// </summary>
        private void OnAppEvent(AppEventData e)
        {
            if (e is AppSettingsEventData settingsEventData)
            {
                if (settingsEventData.Key == "SEND_CRASH_REPORTS")
                {
                    AppCenter.SetEnabledAsync(AppDataSource.ApplicationData.GetValue<bool>("SEND_CRASH_REPORTS"));
                    return;
                }
            }

            if (e is AppNavigateEventData navigateEvent)
            {
                // Navigation is ignored once a user exists or the state machine has left NoUser.
                if (User == null && StateManager.CurrentState == State.NoUser)
                {
                    if (navigateEvent.NavigateTo == AppNavigateEventData.NavigationTarget.LoginPage)
                    {
                        if (navigateEvent.Data != null)
                        {
                            // Data may arrive as a JObject or any other object; others are
                            // converted with JObject.FromObject. For {domain: "x"} with no
                            // version, Domain becomes x and AuthVersion the default, and a null
                            // version token also falls back to the default.
                            var paramData = navigateEvent.Data as JObject
                                ?? JObject.FromObject(navigateEvent.Data);

                            Domain = paramData.ContainsKey("domain") ? paramData["domain"]?.ToString() : null;
                            AuthVersion = !paramData.ContainsKey("version") ? DefaultAuthVersion : paramData["version"]?.ToObject<int>() ?? DefaultAuthVersion;
                        }
                        else
                        {
                            Domain = null;
                            AuthVersion = DefaultAuthVersion;
                        }

                        Instance.AppViewModel.ContentVm = new ViewModels.LoginVm();
                    }

                    // Non-login targets still show the window but leave the current content view
                    // unchanged.
                    ShowMainWindow();
                }
            }
        }

        /// <summary>
        /// AuthVersion
        /// </summary>
        public int AuthVersion { get; set; }

        public NotifyIcon TaskIcon { get; private set; }

        /// <summary>
        /// Application main thread dispatcher
        /// </summary>
        public Dispatcher Dispatcher { get; }

        /// <summary>
        /// Main workflow state
        /// </summary>
        public StateManager StateManager { get; }

        /// <summary>
        /// Application Id
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// App install directory
        /// </summary>
        public string AppDirectory { get; set; }

        /// <summary>
        /// Application data directory
        /// </summary>
        public string DataDirectory { get; set; }

        /// <summary>
        /// Salesforce domain
        /// </summary>
        public string Domain { get; private set; }

        /// <summary>
        /// Main view model
        /// </summary>
        public ViewModels.MainVm AppViewModel { get; }

        /// <summary>
        /// User context
        /// </summary>
        public UserContext User { get; private set; }

        /// <summary>
        /// Key data store
        /// </summary>
        public KeyStore KeyStore { get; private set; }

        /// <summary>
        /// App data store
        /// </summary>
        public AppDataSource AppDataSource { get; private set; }

        /// <summary>
        /// Message bus
        /// </summary>
        public EventBus EventBus { get; private set; }

        /// <summary>
        /// Sync manager
        /// </summary>
        public SyncManager SyncManager { get; private set; }

        /// <summary>
        /// KeepAlive disable syncs
        /// </summary>
        public bool DisableSyncs { get; private set; }
                
        /// <summary>
        /// Web factory
        /// </summary>
        public WebFactory WebFactory { get; private set; }

        /// <summary>
        /// Sources provider
        /// </summary>
        public SourcesProvider SourcesProvider { get; private set; }

        /// <summary>
        /// Service interactions
        /// </summary>
        public ServiceInteractions ServiceInteractions { get; set; }

        /// <summary>
        /// Device provider
        /// </summary>
        public DeviceInfoProvider DeviceInfoProvider { get; protected set; }

        /// <summary>
        /// Debug console
        /// </summary>
        public DevConsole DebugConsole { get; private set; }

        public InstallerProvider InstallerProvider { get; set; }

        public OutlookLink OutlookLink { get; private set; }


        /// <summary>
        /// Display the main window, if not visible
        /// </summary>
        public void ShowMainWindow()
        {
            Dispatcher.InvokeAsync(() =>
            {
                var window = System.Windows.Application.Current.MainWindow;

                if (window != null)
                {
                    window.Show();

                    window.WindowState = System.Windows.WindowState.Normal;

                    // Activate returns false when Windows will not bring the window forward.
                    // Toggling Topmost on and off raises it in z-order without leaving it pinned,
                    // and the toggle is skipped when the window is already topmost.
                    if (!window.Activate() && !window.Topmost)
                    {
                        // get the z-order right
                        window.Topmost = true;
                        window.Topmost = false;
                    }
                }
            });
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public void Initialize()
        {
            // Order matters here. Identity supplies AppId, and the key and data stores are created
            // before their initializer steps. AppDataSource must also exist before the culture
            // setting below and the active-user lookup in InitializeSession are read.
            var initializer = new AppInitializer(this);

            // Initialize identity
            initializer.InitializeIdentity();

            AppId = initializer.AppId;

            // Initialize key vault
            KeyStore = new KeyStore();
            initializer.InitializeKeyStore();

            // Initialize data store
            AppDataSource = new AppDataSource();
            initializer.InitializeDataCore();
            initializer.InitializeBrowserEngine();

            ProtocolUtils.RegisterHandler();

            // A saved culture overrides the OS culture loaded in App.OnStartup; an empty value
            // keeps that one.
            var culture = AppDataSource.ApplicationData.GetValue("SETTINGS_UI_CULTURE");
            if (!string.IsNullOrEmpty(culture))
            {
                LocalizedResources.LanguageManager.Instance.LoadCultureOrDefault(culture);
            }

            // Create taskbar
            CreateTaskbarIcon();

            AppViewModel.ShowTitleBar = true;

            // Web
            WebFactory = new WebFactory();
            SourcesProvider = new SourcesProvider();

            // Info
            DeviceInfoProvider = new DeviceInfoProvider();

            // create http bridge
            _httpBridge =
                new ServiceBridge.HttpBridge("http://localhost:9000");

            // The bridge listens where second launches post their forwarded protocol URLs. A
            // failed start is only logged, and initialization continues without it.
            try
            {
                _httpBridge.Start();
            }
            catch (Exception ex)
            {
                _logger.Error("HTTP bridge failed to start", ex);
            }

            //create and assign service interactions
            ServiceBridge.HttpBridge.ServiceInteractions = new ServiceInteractions();

            // outlook link
            OutlookLink = new OutlookLink();
            OutlookLink.Start();

            // Get started
            InitializeSession(initializer.FirstRun);
        }

        /// <summary>
        /// Initialize state machine
        /// </summary>
        private void InitializeStateMachine()
        {
            // Entering AppInitialize runs the whole Initialize sequence inside this callback,
            // including the session trigger it fires at the end.
            StateManager.OnStateChange(State.AppInitialize, (t) =>
            {
                Initialize();
            });

            StateManager.OnStateChange(State.NoUser, (t) =>
            {
                // The default view is login. It is wrapped in a LogoutVm only when the previous
                // user still has a decryptable access token, which must be read before
                // ClearUserContext below sets User to null.
                ViewModels.VmBase initialVm = new ViewModels.LoginVm();

                // Previous User was logged IN, let's try to do an oAuth logout
                try
                {
                    if (User != null)
                    {
                        var accessToken = User?.AuthInfo?.Decrypted()?.AccessToken;
                        if (!string.IsNullOrEmpty(accessToken))
                            initialVm = new ViewModels.LogoutVm(accessToken, initialVm);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading the token is logged, and the plain login view is
                    // used.
                    _logger.Error("Exception before attempting oauth logout", ex);
                }


                Instance.AppViewModel.ContentVm = initialVm;

                ShowMainWindow();

                // Database connections close and the user context is cleared after the view
                // switches. The bridge then gets a fresh ServiceInteractions instance in place of
                // the previous one.
                ContentDbConnections.CloseAllConnections();

                Instance.ClearUserContext();
                ServiceBridge.HttpBridge.ServiceInteractions = new ServiceInteractions();
            });

            StateManager.OnStateChange(State.LoggedIn, (t) =>
            {
                // Expects User to be set already; Domain is taken from it.
                WebFactory.User = User;
                SourcesProvider.Init();
                this.Domain = this.User.Domain;

                // If any source reports IsSalesforce, the first source tag is chosen, otherwise
                // the second. A null source list also selects the first tag.
                if (SourcesProvider.Sources != null)
                    SharedConstants.SetSource(SourcesProvider.Sources.Any(x => x.IsSalesforce()) ? "salesforce" : "evlevex");
                else
                    SharedConstants.SetSource("salesforce");

                // From here on, crash reporting follows the user's stored SEND_CRASH_REPORTS
                // setting.
                AppCenter.SetEnabledAsync(AppDataSource.ApplicationData.GetValue<bool>("SEND_CRASH_REPORTS"));
                // ValidateUserVm receives the state manager's WentToNoUserState value.
                Instance.AppViewModel.ContentVm = new ViewModels.ValidateUserVm(StateManager.WentToNoUserState);
            });

            StateManager.OnStateChange(State.OnBoarding, (t) =>
            {
                // A previous client means content was connected before. The app is told to clean
                // up the user context, repository tasks stop and connections close before the
                // onboarding view appears.
                if (_client != null)
                {
                    // trigger app clean up
                    EventBus.NotifyEvent(new AppEventData { Event = AppEvent.ApplicationUserContext });
                    _client = null;

                    this.ServiceInteractions?.RepoFactory.StopAllRepoTasks();
                    ContentDbConnections.CloseAllConnections();
                }

                ShowMainWindow();

                StopSyncs();

                Instance.AppViewModel.ContentVm = new ViewModels.OnBoardVm();
            });

            StateManager.OnStateChange(State.OnBoarded, (t) =>
            {
                _logger.Info("User on-boarded");

                // Create tables
                ContentDb.CreateActivityTables();
                // Tables and the search view are created before sources are reloaded and
                // ServiceInteractions is rebuilt.
                ContentDb.CreateOpportunitiesSearchView();

                SourcesProvider.Init();

                //Re-create service interactions
                ServiceInteractions = new ServiceInteractions();
                // The bridge and the new client share this same ServiceInteractions instance.
                ServiceBridge.HttpBridge.ServiceInteractions = this.ServiceInteractions;

                // On UI thread
                Dispatcher.Invoke(() =>
                {
                    // Create client
                    _client = new Velririx.SyriVex(this.ServiceInteractions);
                    // ContentConnected fires on the UI thread right after the client exists,
                    // inside the blocking Dispatcher.Invoke.
                    StateManager.Fire(Triggers.ContentConnected);
                });
            });

            StateManager.OnStateChange(State.ContentReady, (t) =>
            {
                // Data work runs on the thread pool. The continuation below is scheduled on the
                // synchronization context current when this handler runs.
                Task.Run(async () =>
                {
                    // Runs only after onboarding: initial activities, one trickle pass and one
                    // Cudl pass run in that order, then preferences and notifications load. Each
                    // runner gets a fresh token that nothing cancels.
                    if (StateManager.WentToOnboardingState)
                    {
                        _logger.Info("Onboarding - Running InitialActivities, Trickle and Cudl - Started");

                        // Run Cudl on initial activities
                        await new CudlRead().ProcessInitialActivities();

                        // run trickle
                        await new SyncRunner<TrickleRead>(0, null, new CancellationTokenSource().Token).RunOnce();

                        // run cudl
                        await new SyncRunner<CudlRead>(0, null, new CancellationTokenSource().Token).RunOnce();

                        // Get user preference
                        try
                        {
                            await LoadUserPreference();
                        }
                        catch(Exception ex)
                        {
                            // A preference failure is logged and does not stop notifications from
                            // initializing.
                            _logger.Error("Error on loading UserPreference", ex);
                        }

                        // Init the assistant notifications
                        await InitNotifications();

                        _logger.Info("Onboarding - Running InitialActivities, Trickle and Cudl - Completed");
                    }

                    // Runs on every content-ready, so a missing notification table is created and
                    // notifications are initialized even without onboarding.
                    if (!AssistantDb.DoesNotificationTableExist(User.AssistantDbPath))
                    {
                        AssistantDb.CreateNotificationTableIfNotExist(User.AssistantDbPath);
                        await InitNotifications();
                    }

                    // Update user info
                    var userRepo = ServiceInteractions.RepoFactory.GetSalesforceUserRepository();
                    var currentUser = await userRepo.GetCurrentUser();
                    // Division and profile name are refreshed each time. A null current user
                    // leaves Division null and skips the profile lookup.
                    User.Info.Division = currentUser?.GetDivision();

                    var profileId = currentUser?.GetProfileId();
                    if (!string.IsNullOrEmpty(profileId))
                    {
                        User.Info.ProfileName = await userRepo.GetProfileName(profileId);
                    }

                }).ContinueWith((a) =>
                {
                    // ContinueWith without options runs whether the background task succeeded or
                    // faulted. In both cases the window is hidden, ApplicationReady is published
                    // and a new SyncManager starts.
                    _logger.Info("Content-Ready");
                    _logger.Info("AppEvent.ApplicationReady");

                    System.Windows.Application.Current.MainWindow?.Hide();

                    EventBus.NotifyEvent(new AppEventData { Event = AppEvent.ApplicationReady });

                    SyncManager = new SyncManager();
                    SyncManager.Start();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            });

            StateManager.OnStateChange(State.ReAuthorizing, (t) =>
            {
                _logger.Info("Re-Auth");
                _logger.Info("AppEvent.ReAuthorizing");
                // Stops syncing and drops the client and database connections before the re-auth
                // view appears. RestartClient contains the matching rebuild steps.
                StopSyncs();
                EventBus.NotifyEvent(new AppEventData { Event = AppEvent.ReAuthorizing });

                this._client = null;
                this.ServiceInteractions?.RepoFactory.StopAllRepoTasks();
                ContentDbConnections.CloseAllConnections();

                Instance.AppViewModel.ContentVm = new ViewModels.ReAuthVm();
                ShowMainWindow();
            });
        }

        /// <summary>
        /// Initialize and run session
        /// </summary>
        private void InitializeSession(bool firstRun)
        {
            // A first run always starts without a user. Otherwise the stored active user decides
            // which trigger fires.
            if (firstRun)
            {
                StateManager.Fire(Triggers.AppInitializedNoUser);
                return;
            }

            var activeUser = AppDataSource.ApplicationData.GetValue<string>(ContextKeys.ActiveUser);

            if (string.IsNullOrEmpty(activeUser))
            {
                StateManager.Fire(Triggers.AppInitializedNoUser);
                return;
            }

            _logger.Info("App has a user login");

            // Loads the stored user and re-saves it as active, so User is set before any handler
            // for the with-user trigger runs.
            SetUserContext(activeUser);

            _logger.Info($"{User.Info.Email} is logged in. Will validate user");

            StateManager.Fire(Triggers.AppInitializedWithUser);
        }

        /// <summary>
        /// Create Taskbar Icon
        /// </summary>
        private void CreateTaskbarIcon()
        {
            // The icon file is loaded from AppDirectory, which the constructor sets.
            TaskIcon = new System.Windows.Forms.NotifyIcon()
            {
                Icon = new Icon(Path.Combine(AppDirectory, "velririx_pin.ico")),
                Visible = true
            };

            TaskIcon.MouseClick += (sender, args) =>
            {
                if (args.Button == MouseButtons.Left)
                {
                    _logger.Debug("Taskbar => Left Click");


                    // A left click shows the main window in the sign-in and re-auth states and
                    // asks for the left web panel once content is ready. In any other state it
                    // only calls Show, without restoring or activating the window.
                    switch (StateManager.CurrentState)
                    {
                        case State.NoUser:
                        case State.LoggedIn:
                        case State.ReAuthorizing:
                            ShowMainWindow();
                            break;

                        case State.ContentReady:
                            EventBus.NotifyEvent(new AppNavigateEventData(AppNavigateEventData.NavigationTarget.WebLeft, null));
                            break;

                        default:
                            System.Windows.Application.Current.MainWindow?.Show();
                            break;
                    }
                }
                else if (args.Button == MouseButtons.Right)
                {
                    _logger.Debug("Taskbar => Right Click");

                    //Native point
                    var mousePos = Control.MousePosition;

                    // show context menu
                    var w = new ContextMenuWindow(mousePos.X, mousePos.Y);
                    // A right click opens a context menu window at the native cursor position.
                    w.Show();
                    w.Focus();
                }
            };

            _logger.Info("Taskbar icon created");
        }

        /// <summary>
        /// Logout user
        /// </summary>
        public void Logout(bool writePending = true)
        {
            // Syncs stop and LoggedOut is published before pending writes. Passing writePending as
            // false skips the upload, but preferences are still saved.
            StopSyncs();
            EventBus.NotifyEvent(new AppEventData { Event = AppEvent.LoggedOut });

            try
            {
                if (writePending && User != null)
                {
                    WritePendingData();
                }

                SaveUserPreference();
                ServiceInteractions?.RepoFactory.StopAllRepoTasks();
            }
            catch (Exception ex)
            {
                // Errors are logged and reported, and the Logout trigger still fires afterwards.
                _logger.Error($"Error during logout. {ex.Message}", ex);
                Crashes.TrackError(ex);
            }

            // clear domain
            Domain = null;

            StateManager.Fire(Triggers.Logout);
        }

        /// <summary>
        /// Shutdown service
        /// </summary>
        public void Shutdown()
        {
            // Repeat calls return here. The flag is set before teardown, so a failure midway does
            // not lead to a second attempt.
            if (_shutdown)
            {
                return;
            }

            _shutdown = true;

            _logger.Info("Service context is shutting down");

            // Uses the OutlookLink and TaskIcon created in Initialize.
            OutlookLink.Stop();

            StopSyncs();

            TaskIcon.Visible = false;

            try
            {
                // The pending upload and preference backup block until finished. Failures are
                // logged and reported rather than stopping exit.
                WritePendingData();
                SaveUserPreference();
                ServiceInteractions?.RepoFactory.StopAllRepoTasks();
            }
            catch (Exception ex)
            {
                _logger.Error($"Error during shutdown. {ex.Message}", ex);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Create user.
        /// DO NOT USE THIS. ONLY USED BY MICROSOFT AUTH CONNECTOR!
        /// </summary>
        public void CreateUser(string uid, string username, string email, string fname, string lname)
        {
            _logger.Info($"Creating user {fname} if needed");

            // Adds the user when the id is unknown; otherwise updates only when the first or last
            // name differs. For example, a changed email with unchanged names leaves the stored
            // record as it was.
            UserInfo existingUser = AppDataSource.Users.GetUser(uid);

            // Add a new user
            if (existingUser == null)
            {
                AppDataSource.Users.AddUser(new UserInfo()
                {
                    UserId = uid,
                    FirstName = fname,
                    LastName = lname,
                    Email = email,
                    Username = username
                });
                return;
            }

            // Update the existing user
            if (existingUser.FirstName != fname || existingUser.LastName != lname)
            {
                AppDataSource.Users.UpdateUser(new UserInfo()
                {
                    UserId = uid,
                    FirstName = fname,
                    LastName = lname,
                    Email = email,
                    Username = username
                });
            }
        }

        /// <summary>
        /// Set user context
        /// </summary>
        public void SetUserContext(string userId)
        {
            _logger.Info("Creating user context");

            // Persisting the id lets InitializeSession resume this user on the next launch.
            AppDataSource.ApplicationData.SetValue(ContextKeys.ActiveUser, userId);

            _logger.Info("Initializing user data");

            // Looks up the user record by id in AppDataSource.Users and calls Init before the
            // context is used.
            User = new UserContext(AppDataSource.Users.GetUser(userId));
            User.Init();
        }

        /// <summary>
        /// Clear user context
        /// </summary>
        public void ClearUserContext()
        {
            StopSyncs();

            _logger.Info("Clearing user context");

            // InitializeSession treats an empty ActiveUser as no user.
            AppDataSource.ApplicationData.SetValue(ContextKeys.ActiveUser, String.Empty);
            
            if (User != null)
            {
                User.Logout();
                User = null;

                // WebFactory.User is cleared too, undoing what the LoggedIn handler set.
                WebFactory.User = null;
            }
        }

        /// <summary>
        /// Stop syncs
        /// </summary>
        public void StopSyncs()
        {
            _logger.Info("Stopping all syncs");

            // Null-safe and repeatable. Setting SyncManager to null means a new one is created on
            // the next start.
            SyncManager?.Stop();
            SyncManager = null;
        }

        /// <summary>
        /// Restart client, after re-auth
        /// </summary>
        public async void RestartClient()
        {
            // Repeats the OnBoarding cleanup, then the OnBoarded and ContentReady rebuild without
            // the onboarding-only runs. It is async void, so callers cannot await its completion.
            if (_client != null)
            {
                // trigger app clean up
                EventBus.NotifyEvent(new AppEventData { Event = AppEvent.ApplicationUserContext });
                _client = null;

                this.ServiceInteractions?.RepoFactory.StopAllRepoTasks();
                ContentDbConnections.CloseAllConnections();
            }

            System.Windows.Application.Current.MainWindow?.Show();
            System.Windows.Application.Current.MainWindow?.Activate();

            StopSyncs();
            SourcesProvider.Init();

            // Re-create service interactions
            ServiceInteractions = new ServiceInteractions();
            ServiceBridge.HttpBridge.ServiceInteractions = this.ServiceInteractions;

            //Create client
            Dispatcher.Invoke(() =>
            {
                // The client is built on the UI thread, and the call blocks until it is done, as
                // in the OnBoarded handler.
                _client = new Velririx.SyriVex(this.ServiceInteractions);
            });

            var userRepo = ServiceInteractions.RepoFactory.GetSalesforceUserRepository();
            var currentUser = await userRepo.GetCurrentUser();
            User.Info.Division = currentUser?.GetDivision();

            var profileId = currentUser?.GetProfileId();
            if (!string.IsNullOrEmpty(profileId))
            {
                User.Info.ProfileName = await userRepo.GetProfileName(profileId);
            }

            // The window is hidden and a new SyncManager starts only after the user info refresh
            // completes.
            System.Windows.Application.Current.MainWindow?.Hide();

            EventBus.NotifyEvent(new AppEventData { Event = AppEvent.ApplicationReady });

            //Start sync
            SyncManager = new SyncManager();
            SyncManager.Start();
        }

        /// <summary>
        /// Launch debug console
        /// </summary>
        public void LaunchDebugConsole()
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Keeps at most one console open. The Closed handler clears the reference so the
                // next call opens a new one.
                if (DebugConsole == null)
                {
                    DebugConsole = new DevConsole(this);
                    DebugConsole.Closed += (sender, args) => DebugConsole = null;
                }

                DebugConsole.Show();
                DebugConsole.Activate();
            });
        }

        /// <summary>
        /// Upload pending data
        /// </summary>
        private void WritePendingData()
        {
            if (User != null)
            {
                // Task.Run(...).Wait blocks the caller until one CudlWrite pass finishes. Because
                // the async work runs on the thread pool, its continuations do not need the
                // blocked thread.
                Task.Run(async () =>
                {
                    _logger.Debug("Upload pending data");

                    await new SyncRunner<CudlWrite>(0, null, new CancellationTokenSource().Token).RunOnce();

                    _logger.Debug("Pending data uploaded");
                }).Wait();
            }
        }

        /// <summary>
        /// Save User Preference
        /// </summary>
        private void SaveUserPreference()
        {
            if (User != null)
            {
                // Skipped when there is no user or no repository factory; otherwise blocks until
                // recent favorites are backed up.
                if (ServiceInteractions?.RepoFactory != null)
                {
                    Task.Run(async () =>
                    {
                        await ServiceInteractions.AmoRuntime.ContactRepo.BackupRecentFavorites();
                    }).Wait();
                }
            }
        }

        /// <summary>
        /// Load User Preference
        /// </summary>
        private async Task LoadUserPreference()
        {
            if (User != null)
            {
                // Counterpart of SaveUserPreference, awaited during the onboarding runs.
                await ServiceInteractions.AmoRuntime.ContactRepo.RestoreRecentFavorites();
            }
        }

        private async Task InitNotifications()
        {
            if (User != null)
            {
                // Skipped without a user. It is called during onboarding and when the notification
                // table is first created.
                await ServiceInteractions.NotificationProvider.Init();
            }
        }

        #region Constants

        /// <summary>
        /// App context keys
        /// These are used by the bridged HttpContext methods
        /// </summary>
        private static class ContextKeys
        {
            /// <summary>
            /// Key that stores the active user id; an empty value means no user.
            /// </summary>
            public const string ActiveUser = "ACTIVE_USER";
        }

        #endregion
    }
}
