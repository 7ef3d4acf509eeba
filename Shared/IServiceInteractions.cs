namespace Shared
{
    using Data.Repository;
    using Notification;
    using Salesflow;

    /// <summary>
    /// Interface to access services provided by the core Framework.Model.
    /// </summary>
    public interface IServiceInteractions
    {
        /// <summary>
        /// Gets the metadata provider.
        /// </summary>
        IMetadataProvider MetadataProvider { get; }

        /// <summary>
        /// Gets the sources provider.
        /// </summary>
        ISourcesProvider SourcesProvider { get; }

        /// <summary>
        /// Gets the device info provider.
        /// </summary>
        IDeviceInfoProvider DeviceInfoProvider { get; }

        /// <summary>
        /// Gets the application events interface.
        /// </summary>
        IAppEvents AppEvents { get; }

        /// <summary>
        /// Gets the settings provider.
        /// </summary>
        ISettingsProvider SettingsProvider { get; }

        /// <summary>Gets the repository factory.</summary>
        RepoFactory RepoFactory { get; }

        /// <summary>
        /// Gets the Crm support runtime.
        /// </summary>
        AmoRuntime AmoRuntime { get; }

        /// <summary>
        /// Gets the sales flow custom actions helper.
        /// </summary>
        CustomActionsStore CustomActionsStore { get; }

        /// <summary>
        /// Gets the sales flow manager instance.
        /// </summary>
        SalesflowManager SalesflowManager { get; }

        /// <summary>
        /// Gets the user info provider.
        /// </summary>
        IUserInfoProvider UserInfoProvider { get; }

        /// <summary>
        /// Gets the assistance provider.
        /// </summary>
        IAssistanceProvider AssistanceProvider { get; }

        /// <summary>
        /// Gets the log factory instance.
        /// </summary>
        IVelririxLogFactory LogFactory { get; }

        /// <summary>
        /// Gets the Reference provider instance.
        /// </summary>
        IReferenceProvider ReferenceProvider { get; }

        /// <summary>
        /// Gets the Repo provider instance.
        /// </summary>
        IRepoProvider RepoProvider { get; }

        /// <summary>
        /// Gets an http logger instance.
        /// </summary>
        /// <param name="domain">logger domain</param>
        /// <param name="name">logger name</param>
        /// <returns>velririx logger</returns>
        IVelririxLogger GetHttpLogger(string domain, string name);

        /// <summary>
        /// Gets the ClientService provider instance.
        /// </summary>
        IClientServiceProvider ClientServiceProvider { get; }

        /// <summary>
        /// Gets the db config provider instance.
        /// </summary>
        IDbConfigProvider DbConfigProvider { get; }

        /// <summary>
        /// Gets the customizations provider instance.
        /// </summary>
        ICustomizationsProvider CustomizationsProvider { get; }

        /// <summary>
        /// Gets the installer provider instance.
        /// </summary>
        IInstallerProvider InstallerProvider { get; }

        /// <summary>
        /// Indicate to the core framework that metadata is dirty.
        /// </summary>
        void ReloadMetadata();

        /// <summary>
        /// Gets the notification provider instance.
        /// </summary>
        INotificationProvider NotificationProvider { get; }

        /// <summary>
        /// Gets the dev and debug toggles.
        /// </summary>
        IDevDebugInfo DevDebugInfoProvider { get; }

        /// <summary>
        /// Launches the client debug console.
        /// </summary>
        void LaunchDebugConsole();

        /// <summary>
        /// Directly logs out.
        /// </summary>
        void Logout();
    }
}
