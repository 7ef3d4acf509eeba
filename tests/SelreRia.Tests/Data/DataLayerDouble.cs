/*
 * One sealed object plays every host interface the data layer asks for. Its four provider
 * properties and GetParent return the object itself, so any route a converter or the query builder
 * takes ends at the same two dictionaries and the one CRM source. Tests fill Metadata and
 * CustomObjects directly, and a lookup gives null for a missing or null name. Other members throw
 * NotSupportedException, so a test that strays into them fails at that call instead of running on
 * a made-up value.
 */
using System;
using System.Collections.Generic;
using Shared;
using Shared.Constants;
using Shared.Data.Repository;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models;
using Shared.Notification;
using Shared.Salesflow;

namespace SelreRia.Tests.Data
{
    /// <summary>
    /// The host's side that the query builder, the converters and the JSON transforms reach:
    /// metadata and custom-object configs by type, the CRM source, and itself as the client service provider's parent.
    /// Everything else is out of these paths and throws.
    /// </summary>
    /// <remarks>
    /// The field names the data layer uses (META_USER, FIELD_STAGE_NAME, ...) are set per CRM at login:
    /// the tests call <see cref="SharedConstants.SetSource"/> with "salesforce" first.
    /// </remarks>
    internal sealed class DataLayerDouble : IServiceInteractions, IMetadataProvider, IDbConfigProvider, ISourcesProvider, IClientServiceProvider
    {
        /// <summary>
        /// Keyed by object name with the default comparer, so lookups are case-sensitive;
        /// CxQueryBuilderTests fills it per object type.
        /// </summary>
        public Dictionary<string, MetadataObject> Metadata { get; } = new Dictionary<string, MetadataObject>();

        /// <summary>
        /// Read through GetCustomObjectConfig, which gives null for a type that has no entry here.
        /// </summary>
        public Dictionary<string, CustomObjectConfig> CustomObjects { get; } = new Dictionary<string, CustomObjectConfig>();

        /// <summary>
        /// Source id 1 with the Salesforce type, matching the source_id that the contact records in
        /// CudlTransformTests carry.
        /// </summary>
        public Source CurrentCrmSource { get; } = new Source(1, SharedConstants.SOURCE_TYPE_SALESFORCE);

        public IMetadataProvider MetadataProvider => this;
        public IDbConfigProvider DbConfigProvider => this;
        public ISourcesProvider SourcesProvider => this;
        public IClientServiceProvider ClientServiceProvider => this;

        /// <summary>
        /// The null check comes first because Dictionary.TryGetValue throws ArgumentNullException
        /// on a null key; an unknown name falls through to null.
        /// </summary>
        public MetadataObject GetObjectMetadata(string objectName) => objectName != null && Metadata.TryGetValue(objectName, out var m) ? m : null;
        public CustomObjectConfig GetCustomObjectConfig(string salesforceType) => salesforceType != null && CustomObjects.TryGetValue(salesforceType, out var c) ? c : null;
        public IServiceInteractions GetParent() => this;

        /// <summary>
        /// Every member from here on throws when called, except the string GetSourceByType.
        /// </summary>
        public Dictionary<string, int> DivisionMap => throw new NotSupportedException();
        public StandardObjectConfig GetStandardObjectConfig(string salesforceType) => throw new NotSupportedException();
        public IList<StandardObjectConfig> GetAllStandardObjectConfig() => throw new NotSupportedException();
        public IList<CustomObjectConfig> GetAllCustomObjectConfig() => throw new NotSupportedException();
        public bool IsSupportedCustomObjectType(string salesforceType) => throw new NotSupportedException();
        public string GetCustomListIcon(string filename) => throw new NotSupportedException();
        public Source[] Sources => throw new NotSupportedException();
        public string[] SourceTypes => throw new NotSupportedException();
        public Source SalesforceSource => throw new NotSupportedException();
        public Source SyriVexSource => throw new NotSupportedException();
        public Source EvleVexSource => throw new NotSupportedException();
        public Source GetSourceById(int id) => throw new NotSupportedException();
        public SharedConstants.SourceType GetSourceTypeById(int id) => throw new NotSupportedException();
        /// <summary>
        /// Only this string overload answers. The current CRM source's type returns that source,
        /// and any other type returns null; the enum overload below throws.
        /// </summary>
        public Source GetSourceByType(string sourceType) => sourceType == CurrentCrmSource.SourceType ? CurrentCrmSource : null;
        public Source GetSourceByType(SharedConstants.SourceType sourceType) => throw new NotSupportedException();
        public object ServiceProvider() => throw new NotSupportedException();
        public IDeviceInfoProvider DeviceInfoProvider => throw new NotSupportedException();
        public IAppEvents AppEvents => throw new NotSupportedException();
        public ISettingsProvider SettingsProvider => throw new NotSupportedException();
        public RepoFactory RepoFactory => throw new NotSupportedException();
        public AmoRuntime AmoRuntime => throw new NotSupportedException();
        public CustomActionsStore CustomActionsStore => throw new NotSupportedException();
        public SalesflowManager SalesflowManager => throw new NotSupportedException();
        public IUserInfoProvider UserInfoProvider => throw new NotSupportedException();
        public IAssistanceProvider AssistanceProvider => throw new NotSupportedException();
        public IVelririxLogFactory LogFactory => throw new NotSupportedException();
        public IReferenceProvider ReferenceProvider => throw new NotSupportedException();
        public IRepoProvider RepoProvider => throw new NotSupportedException();
        public ICustomizationsProvider CustomizationsProvider => throw new NotSupportedException();
        public IInstallerProvider InstallerProvider => throw new NotSupportedException();
        public INotificationProvider NotificationProvider => throw new NotSupportedException();
        public IDevDebugInfo DevDebugInfoProvider => throw new NotSupportedException();
        public IVelririxLogger GetHttpLogger(string domain, string name) => throw new NotSupportedException();
        public void ReloadMetadata() => throw new NotSupportedException();
        public void LaunchDebugConsole() => throw new NotSupportedException();
        public void Logout() => throw new NotSupportedException();
    }
}
