/*
 * Implements IServiceInteractions by gathering providers from the ServiceContext singleton or
 * creating them here. Several properties read ServiceContext on every access, while the others are
 * fixed when the object is built. The constructor passes this object to the providers it creates,
 * and builds the content-dependent services (AmoRuntime, CustomActionsStore, SalesflowManager,
 * NotificationProvider) only if the state at construction is OnBoarded or ContentReady; otherwise
 * they stay null for this instance's lifetime.
 */
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Data.Repository;
using Shared.Notification;
using Shared.Salesflow;
using NorvoRo;
using SelreRia.Db;
using SelreRia.Db.Contexts;
using SelreRia.Models;
using SelreRia.Utilities;

namespace SelreRia
{
    public class ServiceInteractions : IServiceInteractions
    {
        /// <summary>
        /// ReloadMetadata swaps this instance, but RepoFactory gets its own separate
        /// MetadataProvider at construction and keeps it.
        /// </summary>
        public IMetadataProvider MetadataProvider { get; private set; } = new MetadataProvider(ServiceContext.Instance);
        public ISourcesProvider SourcesProvider => ServiceContext.Instance.SourcesProvider;
        public IDeviceInfoProvider DeviceInfoProvider { get; }

        /// <summary>
        /// Evaluated on each access, so it follows the current user's customizations.
        /// </summary>
        public ICustomizationsProvider CustomizationsProvider => ServiceContext.Instance.User.Customizations;
        public IAppEvents AppEvents => ServiceContext.Instance.EventBus;
        public IInstallerProvider InstallerProvider => ServiceContext.Instance.InstallerProvider;
        public ISettingsProvider SettingsProvider { get; } = new SettingsProvider();
        public IUserInfoProvider UserInfoProvider { get; } = new UserInfoProvider();
        public IAssistanceProvider AssistanceProvider { get; } = new AssistanceProvider();

        public IClientServiceProvider ClientServiceProvider { get; }

        public RepoFactory RepoFactory { get; }
        public AmoRuntime AmoRuntime { get; }
        public CustomActionsStore CustomActionsStore { get; }
        public SalesflowManager SalesflowManager { get; }

        public IVelririxLogFactory LogFactory { get; } = new ClientLogger("SyriVex");
        public IDbConfigProvider DbConfigProvider { get; } = new DbConfigProvider(ServiceContext.Instance);
        /// <summary>
        /// Static, so all instances share one repos logger.
        /// </summary>
        private static IVelririxLogFactory RepoLogFactory { get; } = new ClientLogger("repos");

        public ServiceInteractions()
        {
            // These receive this while the constructor is still running, so properties assigned
            // further down, such as DeviceInfoProvider and AmoRuntime, are still null at that
            // moment; ClientServiceProvider must exist before RepoFactory, which is given it.
            ClientServiceProvider = new ClientServiceProvider(this);
            ReferenceProvider = new ReferenceProvider(this);
            RepoProvider = new RepoProvider(this);
            // The delegate runs each time a context is requested and yields null when there is no
            // user or the state is not ContentReady, so its callers must cope with a null context.
            RepoFactory = new RepoFactory(() =>
            {
                var serviceContext = ServiceContext.Instance;
                if (serviceContext.User == null)
                {
                    return null;
                }

                if (serviceContext.StateManager.CurrentState != StateManager.State.ContentReady)
                {
                    return null;
                }

                return new ContentDbContext();
            }, new MetadataProvider(ServiceContext.Instance), ServiceContext.Instance.SourcesProvider,
                RepoLogFactory, ClientServiceProvider);

            DeviceInfoProvider = ServiceContext.Instance.DeviceInfoProvider;
            DevDebugInfoProvider = new DevDebugInfo();
            var state = ServiceContext.Instance.StateManager.CurrentState;
            // OnBoarded also qualifies here, although the RepoFactory delegate needs ContentReady;
            // AmoRuntime's delegate has no state check and always creates a context.
            if (state == StateManager.State.OnBoarded || state == StateManager.State.ContentReady)
            {
                AmoRuntime = new AmoRuntime(this, () => new ContentDbContext());
                CustomActionsStore = new CustomActionsStore();
                // The "actions" customization is loaded only if user and customizations both exist
                // now; otherwise the store starts empty.
                if (ServiceContext.Instance.User != null && ServiceContext.Instance.User.Customizations != null)
                {
                    CustomActionsStore.Update(ServiceContext.Instance.User.Customizations.GetCustomization<JObject>("actions"));
                }

                SalesflowManager = new SalesflowManager(this);
                NotificationProvider = new NotificationRepo(this, () => new AssistantDbContext());
            }
        }

        public void ReloadMetadata()
        {
            MetadataProvider = new MetadataProvider(ServiceContext.Instance);
        }

        public void LaunchDebugConsole()
        {
            ServiceContext.Instance.LaunchDebugConsole();
        }

        public IReferenceProvider ReferenceProvider { get; }
        public IRepoProvider RepoProvider { get; }
        public INotificationProvider NotificationProvider { get; }
        public IDevDebugInfo DevDebugInfoProvider { get; }

        public IVelririxLogger GetHttpLogger(string domain, string name)
        {
            // Domain and name are joined with a pipe, so "crm" and "http" give "crm|http".
            return Logger.Generic($"{domain}|{name}");
        }

        public void Logout()
        {
            ServiceContext.Instance.Logout(true);
        }
    }
}
