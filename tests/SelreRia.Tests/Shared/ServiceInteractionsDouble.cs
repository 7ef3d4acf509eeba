/*
 * Stands in for the host so shared code can run in tests. One instance serves as metadata provider
 * and event hub, and it records every event it is told about. Providers that the tested paths
 * never read return null, and calls that would reach a real host throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Shared;
using Shared.Data.Repository;
using Shared.Metadata;
using Shared.Notification;
using Shared.Salesflow;

namespace SelreRia.Tests.Shared
{
    /// <summary>
    /// The host's side of the contract, with only what the salesflow and formula paths read:
    /// metadata by object name, the custom actions store, an event sink its subscribers hear, a settable notification store and log factory.
    /// </summary>
    internal sealed class ServiceInteractionsDouble : IServiceInteractions, IMetadataProvider, IAppEvents
    {
        /// <summary>
        /// Object metadata keyed by object name, fixed for the lifetime of the double.
        /// </summary>
        private readonly Dictionary<string, MetadataObject> _metadata;
        private readonly Subject<AppEventData> _subscribers = new Subject<AppEventData>();

        public ServiceInteractionsDouble(Dictionary<string, MetadataObject> metadata = null)
        {
            // Without metadata, every lookup answers null.
            _metadata = metadata ?? new Dictionary<string, MetadataObject>();
        }

        /// <summary>
        /// Every event passed to NotifyEvent, in call order, kept for assertions.
        /// </summary>
        public List<AppEventData> Events { get; } = new List<AppEventData>();

        public IMetadataProvider MetadataProvider => this;

        public IAppEvents AppEvents => this;

        public CustomActionsStore CustomActionsStore { get; } = new CustomActionsStore();

        /// <summary>
        /// A new empty map on each read, so no division numbers are known.
        /// </summary>
        public Dictionary<string, int> DivisionMap => new Dictionary<string, int>();

        public MetadataObject GetObjectMetadata(string objectName)
        {
            // A null name answers null, since Dictionary.TryGetValue throws on a null key.
            return objectName != null && _metadata.TryGetValue(objectName, out var metadata) ? metadata : null;
        }

        public void NotifyEvent(AppEventData e)
        {
            // The event is recorded before subscribers run, so a subscriber that reads Events
            // already finds it.
            Events.Add(e);
            _subscribers.OnNext(e);
        }

        /// <summary>
        /// Subscriptions go to the Subject, and disposing the returned handle stops delivery.
        /// </summary>
        public IDisposable Subscribe(IObserver<AppEventData> subscriber) => _subscribers.Subscribe(subscriber);

        public ISourcesProvider SourcesProvider => null;
        public IDeviceInfoProvider DeviceInfoProvider => null;
        public ISettingsProvider SettingsProvider => null;
        public RepoFactory RepoFactory => null;
        public AmoRuntime AmoRuntime => null;
        public SalesflowManager SalesflowManager => null;
        public IUserInfoProvider UserInfoProvider => null;
        public IAssistanceProvider AssistanceProvider => null;
        /// <summary>
        /// Settable so a test can supply a log factory, as ActionExecutorTests does.
        /// </summary>
        public IVelririxLogFactory LogFactory { get; set; }
        public IReferenceProvider ReferenceProvider => null;
        public IRepoProvider RepoProvider => null;
        public IClientServiceProvider ClientServiceProvider => null;
        public IDbConfigProvider DbConfigProvider => null;
        public ICustomizationsProvider CustomizationsProvider => null;
        public IInstallerProvider InstallerProvider => null;
        public INotificationProvider NotificationProvider { get; set; }
        public IDevDebugInfo DevDebugInfoProvider => null;
        public IVelririxLogger GetHttpLogger(string domain, string name) => throw new NotSupportedException();
        public void ReloadMetadata() => throw new NotSupportedException();
        public void LaunchDebugConsole() => throw new NotSupportedException();
        public void Logout() => throw new NotSupportedException();
    }
}
