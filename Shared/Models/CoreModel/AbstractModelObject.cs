using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.Model;
using Shared.Utils;
using static Shared.Models.CoreModel.Enums;

namespace Shared.Models.CoreModel
{
    /// <summary>
    /// Base of the synced model objects (contacts, opportunities, users, custom objects, ...).
    /// The fields live in a property bag of <see cref="ModelProperty"/>, metadata under the "_meta::" prefix,
    /// arrays of records in child tables; the record travels as the server's
    /// {id, remote_id, version, source_id, data{}, metadata{}} JSON.
    /// </summary>
    public abstract class AbstractModelObject : IModelObject, IVelririxObject, INotifyPropertyChanged
    {
        private const string DIVISION = "Division__s";
        private const string IS_HIDDEN = "is_hidden";

        private readonly IAnyObjectType _objectType;
        private readonly Dictionary<string, List<IRecordInChildTable>> _childTables = new Dictionary<string, List<IRecordInChildTable>>();
        private string _recordId;
        private string _remoteId;
        private int? _sourceId;
        private int? _version;
        private string _recordTypeId;
        private bool _isNew;
        private bool? _needsSync;
        private bool? _tombstoned;
        private RecordSyncStatus _recordSyncStatus = RecordSyncStatus.None;
        private string _syncErrorCode;
        private List<string> _syncErrorFields;
        private string _syncErrorMessage;
        private bool _anyPropertiesChanged;

        /// <summary>
        /// Record id of the company this object belongs to.
        /// </summary>
        protected string _companyId;

        /// <summary>
        /// Date of the last change made on this device.
        /// </summary>
        public DateTime? _DeviceLastModifiedDate;

        /// <summary>
        /// Creates an object of the given type.
        /// </summary>
        /// <param name="objectType">type of the object.</param>
        protected AbstractModelObject(IAnyObjectType objectType)
        {
            // Nearly every member reads _objectType, so a missing type is rejected here instead of
            // failing later with a null reference.
            _objectType = objectType ?? throw new ArgumentNullException(nameof(objectType));
        }

        /// <summary>
        /// Raised when a property, a reference or the client service provider changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property bag, by key; metadata keys start with "_meta::".
        /// </summary>
        public Dictionary<string, ModelProperty> FieldCollection { get; } = new Dictionary<string, ModelProperty>();

        /// <summary>
        /// The client service provider set by <see cref="SetClientServicesProviders"/>.
        /// </summary>
        public IClientServiceProvider ClientServiceProvider { get; private set; }

        /// <summary>
        /// The sources provider of the client service provider.
        /// </summary>
        public ISourcesProvider SourcesProvider { get; private set; }

        /// <summary>
        /// The metadata provider of the client service provider.
        /// </summary>
        public IMetadataProvider MetadataProvider { get; private set; }

        /// <summary>
        /// Salesforce metadata of this object's type.
        /// </summary>
        public MetadataObject SalesforceMetadata { get; protected set; }

        /// <summary>
        /// The record id.
        /// </summary>
        public string Id => GetRecordId();

        /// <summary>
        /// The metadata type of this object (Account, Contact, Lead, Opportunity, User, ...).
        /// </summary>
        public string ModelType => _objectType.GetMetaType();

        /// <summary>
        /// The registered property change listeners.
        /// </summary>
        protected List<ModelPropertyChangeListener> PropertyChangeListeners { get; } = new List<ModelPropertyChangeListener>();

        #region Type and providers

        /// <summary>
        /// Gets the object type.
        /// </summary>
        /// <returns>the object type.</returns>
        public IAnyObjectType GetVelririxType()
        {
            return _objectType;
        }

        /// <summary>
        /// Gets the Salesforce type of this object.
        /// </summary>
        /// <returns>the Salesforce type.</returns>
        public string GetSalesforceType()
        {
            return _objectType.GetSalesforceType();
        }

        /// <summary>
        /// Whether this object is a company (account).
        /// </summary>
        /// <returns>true for a company.</returns>
        public bool IsCompany()
        {
            return _objectType.Equivalent(ModelConstants.VelririxObjectType.Company);
        }

        /// <summary>
        /// Whether this object is a lead.
        /// </summary>
        /// <returns>true for a lead.</returns>
        public bool IsLead()
        {
            return _objectType.Equivalent(ModelConstants.VelririxObjectType.Lead);
        }

        /// <summary>
        /// Whether this object is a person (contact).
        /// </summary>
        /// <returns>true for a person.</returns>
        public bool IsPerson()
        {
            return _objectType.Equivalent(ModelConstants.VelririxObjectType.Person);
        }

        /// <summary>
        /// Gets the name to show for this object.
        /// </summary>
        /// <returns>the display name.</returns>
        public abstract string GetDisplayName();

        /// <summary>
        /// Gets a reference to this object.
        /// </summary>
        /// <returns>the reference.</returns>
        public ReferenceObject AsReferenceObject()
        {
            var reference = new ReferenceObject(GetDisplayName(), ModelType, GetRecordId());
            reference.SetClientServiceCallbacks(ClientServiceProvider);
            return reference;
        }

        /// <summary>
        /// Sets the client service provider, and from it the sources and metadata providers and this type's metadata.
        /// </summary>
        /// <param name="csp">client service provider.</param>
        public void SetClientServicesProviders(IClientServiceProvider csp)
        {
            ClientServiceProvider = csp;
            // A null provider clears the sources provider, the metadata provider and the
            // Salesforce metadata, and PropertyChanged is still raised.
            IServiceInteractions parent = csp?.GetParent();
            SourcesProvider = parent?.SourcesProvider;
            MetadataProvider = parent?.MetadataProvider;
            // Metadata is looked up by the meta type, not the Salesforce type.
            SalesforceMetadata = MetadataProvider?.GetObjectMetadata(_objectType.GetMetaType());
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ClientServiceProvider)));
        }

        /// <summary>
        /// Gets the Salesforce metadata of this object's type.
        /// </summary>
        /// <returns>the metadata, or null.</returns>
        public MetadataObject GetSalesforceMetadata()
        {
            return SalesforceMetadata;
        }

        /// <summary>
        /// Gets the Salesforce metadata of a field.
        /// </summary>
        /// <param name="key">field name.</param>
        /// <returns>the field's metadata, or null.</returns>
        public FieldInfo GetSalesforceMetadata(string key)
        {
            FieldInfo fieldInfo = null;
            // fieldInfo stays null when the metadata, its field map or the key is missing.
            SalesforceMetadata?.Fields?.TryGetValue(key, out fieldInfo);
            return fieldInfo;
        }

        /// <summary>
        /// Gets the standard (non-Salesforce) metadata of a field.
        /// </summary>
        /// <param name="key">field name.</param>
        /// <returns>the field's metadata, or null.</returns>
        public FieldInfo GetStdMetadata(string key)
        {
            FieldInfo fieldInfo = null;
            SalesforceMetadata?.StandardMetadata?.Fields?.TryGetValue(key, out fieldInfo);
            return fieldInfo;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a property as it is stored.
        /// </summary>
        /// <param name="key">property key.</param>
        /// <returns>the value, or null.</returns>
        public object GetProperty(string key)
        {
            return GetProperty(key, (string)null);
        }

        /// <summary>
        /// Gets a property converted to a field type (string, boolean, date, double, reference, ...).
        /// </summary>
        /// <param name="key">property key.</param>
        /// <param name="dataType">field type; null for the value as it is stored.</param>
        /// <returns>the value, or null.</returns>
        public virtual object GetProperty(string key, string dataType)
        {
            // A null or empty dataType reads the value as stored, with no conversion.
            return OnGetProperty(key, string.IsNullOrEmpty(dataType) ? ModelConstants.PropertyDataType.Unset : ModelConstants.FromFieldTypeToPropertyDataType(dataType));
        }

        /// <summary>
        /// Reads a property from the property bag.
        /// </summary>
        /// <param name="key">property key.</param>
        /// <param name="type">type to convert the value to.</param>
        /// <returns>the value, or null.</returns>
        protected object OnGetProperty(string key, ModelConstants.PropertyDataType type)
        {
            // The explicit null check matters because Dictionary.TryGetValue throws on a null key.
            return key != null && FieldCollection.TryGetValue(key, out ModelProperty property) ? property.GetValue(type) : null;
        }

        /// <summary>
        /// Sets a property, asking the listeners first and telling them after.
        /// </summary>
        /// <param name="key">property key.</param>
        /// <param name="value">new value.</param>
        public virtual void SetProperty(string key, object value)
        {
            // All() stops at the first listener that says no, so later listeners are not asked and
            // nothing is written. When SetField reports no change, no one is notified.
            if (NotifyBeforePropertyChange(key, value) && SetField(key, value))
            {
                NotifyPropertyChanged(key);
            }
        }

        /// <summary>
        /// Gets a property as it is stored.
        /// </summary>
        /// <param name="key">property key.</param>
        /// <returns>the value, or null.</returns>
        public object GetValue(string key)
        {
            return GetProperty(key);
        }

        /// <summary>
        /// Gets a property converted to a field type.
        /// </summary>
        /// <param name="key">property key.</param>
        /// <param name="dataType">field type.</param>
        /// <returns>the value, or null.</returns>
        public object GetValue(string key, string dataType)
        {
            return GetProperty(key, dataType);
        }

        /// <summary>
        /// Sets a property.
        /// </summary>
        /// <param name="key">property key.</param>
        /// <param name="value">new value.</param>
        public void SetValue(string key, object value)
        {
            SetProperty(key, value);
        }

        /// <summary>
        /// Gets the properties, metadata included.
        /// </summary>
        /// <returns>the properties.</returns>
        public List<ModelProperty> GetPropertyCollection()
        {
            return FieldCollection.Values.ToList();
        }

        /// <summary>
        /// Gets a metadata value.
        /// </summary>
        /// <param name="key">metadata key, without the "_meta::" prefix.</param>
        /// <returns>the value, or null.</returns>
        public object GetMetadata(string key)
        {
            return OnGetProperty(SharedConstants.PREFIX_META + key, ModelConstants.PropertyDataType.Unset);
        }

        /// <summary>
        /// Sets a metadata value.
        /// </summary>
        /// <param name="key">metadata key, without the "_meta::" prefix.</param>
        /// <param name="value">new value.</param>
        public void SetMetadata(string key, object value)
        {
            // Metadata is written without asking listeners and raises no events, but it still sets
            // the changed flag.
            SetField(SharedConstants.PREFIX_META + key, value);
        }

        /// <summary>
        /// Gets the division.
        /// </summary>
        /// <returns>the division, or null.</returns>
        public string GetDivision()
        {
            return GetProperty(DIVISION, "string") as string;
        }

        /// <summary>
        /// Sets the division.
        /// </summary>
        /// <param name="division">division.</param>
        public void SetDivision(string division)
        {
            SetProperty(DIVISION, division);
        }

        /// <summary>
        /// Whether this object is hidden.
        /// </summary>
        /// <returns>true when hidden.</returns>
        public bool IsHidden()
        {
            // A missing value or one that does not convert to a boolean counts as not hidden.
            return GetProperty(IS_HIDDEN, "boolean") as bool? == true;
        }

        private bool SetField(string key, object value)
        {
            // A property created here takes the current record id; SetRecordId later updates every
            // existing property.
            if (!FieldCollection.TryGetValue(key, out ModelProperty property))
            {
                property = new ModelProperty(key);
                property.SetParentRecordId(_recordId);
                FieldCollection[key] = property;
            }
            // When ModelProperty.SetValue returns false (read here as "no change"), the changed
            // flag is left alone.
            if (!property.SetValue(value))
            {
                return false;
            }
            _anyPropertiesChanged = true;
            return true;
        }

        #endregion

        #region Child tables

        /// <summary>
        /// Gets the rows of a child table.
        /// </summary>
        /// <typeparam name="T">row type.</typeparam>
        /// <param name="childTable">child table name.</param>
        /// <returns>the rows, empty when the table is not set.</returns>
        public ImmutableList<T> GetChildTableReadonly<T>(string childTable) where T : IRecordInChildTable
        {
            // Cast<T> throws if a stored row is not a T. The immutable list holds the stored row
            // instances, not copies.
            return _childTables.TryGetValue(childTable, out List<IRecordInChildTable> rows) ? rows.Cast<T>().ToImmutableList() : ImmutableList<T>.Empty;
        }

        /// <summary>
        /// Gets copies of the rows of a child table.
        /// </summary>
        /// <typeparam name="T">row type.</typeparam>
        /// <param name="childTable">child table name.</param>
        /// <returns>the copied rows.</returns>
        public List<T> GetCopyOfChildTable<T>(string childTable) where T : IRecordInChildTable
        {
            // Each row goes through Clone<T>, unlike GetChildTableReadonly, which hands out the
            // stored rows.
            return GetChildTableReadonly<T>(childTable).Select(row => row.Clone<T>()).ToList();
        }

        /// <summary>
        /// Replaces the rows of a child table.
        /// </summary>
        /// <typeparam name="T">row type.</typeparam>
        /// <param name="childTable">child table name.</param>
        /// <param name="rows">new rows.</param>
        protected void SetChildTable<T>(string childTable, List<T> rows) where T : IRecordInChildTable
        {
            // A null list is stored as an empty table. Replacing a table marks the record changed
            // but asks no listener and raises no event.
            _childTables[childTable] = rows?.Cast<IRecordInChildTable>().ToList() ?? new List<IRecordInChildTable>();
            _anyPropertiesChanged = true;
        }

        #endregion

        #region References

        /// <summary>
        /// Resolves the object a reference property points to.
        /// </summary>
        /// <param name="key">reference property key.</param>
        /// <returns>the referenced object, or null.</returns>
        public async Task<IReferenceable> GetReference(string key)
        {
            // Returns null without awaiting when no reference object can be built from the stored
            // value.
            ReferenceObject reference = ReferenceObject.Create(GetProperty(key, "reference"), ClientServiceProvider);
            return reference == null ? null : await reference.GetReference();
        }

        /// <summary>
        /// Points a reference property to an object, asking the listeners first and telling them after.
        /// </summary>
        /// <param name="key">reference property key.</param>
        /// <param name="obj">referenced object, or null to clear.</param>
        /// <returns>a completed task.</returns>
        public Task SetReference(string key, IReferenceable obj)
        {
            // The reference is stored as the JSON of a ReferenceObject, and a null obj stores
            // null. The first veto stops the change, just as in SetProperty.
            if (PropertyChangeListeners.All(listener => listener.OnBeforeReferenceChange(key, obj)) && SetField(key, obj?.AsReferenceObject()?.ToJson()))
            {
                foreach (ModelPropertyChangeListener listener in PropertyChangeListeners)
                {
                    listener.OnReferenceChanged(key);
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
            }
            // All the work is synchronous; the task is always already completed.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the keys of the properties that hold a reference.
        /// </summary>
        /// <returns>the reference keys.</returns>
        public List<string> GetReferenceKeys()
        {
            // A key counts only if it ends in the suffix and its stored value is a JObject.
            // FromJson keeps JSON objects as JObject.
            return FieldCollection.Keys
                .Where(key => key.EndsWith(SharedConstants.SUFFIX_VELRIRIX) && OnGetProperty(key, ModelConstants.PropertyDataType.Unset) is JObject)
                .ToList();
        }

        /// <summary>
        /// Removes the "_velririx" suffix of a reference key.
        /// </summary>
        /// <param name="key">reference key.</param>
        /// <returns>the field name.</returns>
        protected static string RemoveUnderscoreVelririxSuffix(string key)
        {
            return DataUtils.RemoveSuffix(key, SharedConstants.SUFFIX_VELRIRIX);
        }

        #endregion

        #region Ids

        /// <summary>
        /// Gets the local record id.
        /// </summary>
        /// <returns>the record id.</returns>
        public string GetRecordId()
        {
            return _recordId;
        }

        /// <summary>
        /// Sets the local record id.
        /// </summary>
        /// <param name="recordId">record id.</param>
        /// <param name="isNew">whether the record is not saved yet.</param>
        public void SetRecordId(string recordId, bool isNew)
        {
            _recordId = recordId;
            _isNew = isNew;
            // Keeps every property's parent record id equal to the record's own id.
            foreach (ModelProperty property in FieldCollection.Values)
            {
                property.SetParentRecordId(recordId);
            }
        }

        /// <summary>
        /// Sets the source, the remote id and the record id made from them.
        /// </summary>
        /// <param name="source">source of the record.</param>
        /// <param name="remoteId">id of the record in its source.</param>
        /// <param name="isNew">whether the record is not saved yet.</param>
        public void SetRecordId(Source source, string remoteId, bool isNew)
        {
            _sourceId = source?.Id;
            _remoteId = remoteId;
            // The record id is derived from the source id and remote id; a null source passes a
            // null source id.
            SetRecordId(ModelHelper.GenerateRecordId(_sourceId, remoteId), isNew);
        }

        /// <summary>
        /// Gets the id of the record in its source.
        /// </summary>
        /// <returns>the remote id.</returns>
        public virtual string GetRemoteId()
        {
            return _remoteId;
        }

        /// <summary>
        /// Sets the id of the record in its source.
        /// </summary>
        /// <param name="remoteId">remote id.</param>
        public void SetRemoteId(string remoteId)
        {
            // Changing the remote id alone does not regenerate the record id; use
            // SetRecordId(Source, string, bool) for that.
            _remoteId = remoteId;
        }

        /// <summary>
        /// Gets the source id.
        /// </summary>
        /// <returns>the source id.</returns>
        public int? GetSourceId()
        {
            return _sourceId;
        }

        /// <summary>
        /// Sets the source id.
        /// </summary>
        /// <param name="sourceId">source id.</param>
        public void SetSourceId(int? sourceId)
        {
            // Like SetRemoteId, this leaves the record id unchanged.
            _sourceId = sourceId;
        }

        /// <summary>
        /// Sets the source.
        /// </summary>
        /// <param name="source">source.</param>
        public void SetSource(Source source)
        {
            SetSourceId(source?.Id);
        }

        /// <summary>
        /// Gets the company record id.
        /// </summary>
        /// <returns>the company record id.</returns>
        public string GetCompanyId()
        {
            return _companyId;
        }

        /// <summary>
        /// Sets the company record id.
        /// </summary>
        /// <param name="value">company record id.</param>
        public void SetCompanyId(string value)
        {
            _companyId = value;
        }

        /// <summary>
        /// Gets the record type id.
        /// </summary>
        /// <returns>the record type id.</returns>
        public string GetRecordTypeId()
        {
            return _recordTypeId;
        }

        /// <summary>
        /// Sets the record type id.
        /// </summary>
        /// <param name="recordTypeId">record type id.</param>
        public void SetRecordTypeId(string recordTypeId)
        {
            _recordTypeId = recordTypeId;
        }

        /// <summary>
        /// Gets the server version of the record.
        /// </summary>
        /// <returns>the version.</returns>
        public int? GetVersion()
        {
            return _version;
        }

        /// <summary>
        /// Sets the server version of the record.
        /// </summary>
        /// <param name="version">version.</param>
        public void SetVersion(int? version)
        {
            _version = version;
        }

        /// <summary>
        /// Whether the record is not saved yet.
        /// </summary>
        /// <returns>true when new.</returns>
        public bool IsNew()
        {
            return _isNew;
        }

        /// <summary>
        /// Marks the record as saved.
        /// </summary>
        public void SetNotNew()
        {
            _isNew = false;
        }

        /// <summary>
        /// Whether the record comes from a device source.
        /// </summary>
        /// <returns>true for a device record.</returns>
        public bool IsDeviceOnly()
        {
            // False when there is no source id, no sources provider, or the source id is unknown.
            return _sourceId.HasValue && SourcesProvider?.GetSourceById(_sourceId.Value)?.IsDevice() == true;
        }

        /// <summary>
        /// Gets the record id of this record in the CRM source.
        /// </summary>
        /// <returns>the CRM record id, or null.</returns>
        public string GetSalesforceRecordId()
        {
            Source crm = SourcesProvider?.CurrentCrmSource;
            if (crm == null)
            {
                return null;
            }
            // A record that belongs to the CRM source is already keyed by its CRM id.
            if (_sourceId == crm.Id)
            {
                return _recordId;
            }
            // Otherwise the CRM id is built from the record's "Id" field; a blank field gives
            // null.
            string salesforceId = GetProperty("Id", "string") as string;
            return string.IsNullOrEmpty(salesforceId) ? null : ModelHelper.GenerateRecordId(crm.Id, salesforceId);
        }

        /// <summary>
        /// Gets the record id this record had in SyriVex before it moved to the CRM.
        /// </summary>
        /// <returns>the SyriVex record id, or null.</returns>
        public string GetSyriVexRecordId()
        {
            return GetMetadata(ModelConstants.META_SYRIVEX_RECORD_ID)?.ToString();
        }

        #endregion

        #region Push to source ids

        /// <summary>
        /// Gets the ids of the sources this record is to be pushed to.
        /// </summary>
        /// <returns>the source ids, or null.</returns>
        public List<int> GetPushToSourceId()
        {
            return GetSourceIds(ModelConstants.META_PUSH_TO_SOURCE_IDS);
        }

        /// <summary>
        /// Gets the ids of the sources this record was pushed to.
        /// </summary>
        /// <returns>the source ids, or null.</returns>
        public List<int> GetPushedSourceId()
        {
            return GetSourceIds(ModelConstants.META_PUSHED_SOURCE_IDS);
        }

        /// <summary>
        /// Adds a source to push this record to.
        /// </summary>
        /// <param name="sourceId">source id.</param>
        public void AddPushToSourceId(int sourceId)
        {
            List<int> sourceIds = GetPushToSourceId() ?? new List<int>();
            // A source already listed is not added twice, and the metadata is rewritten only when
            // the list actually grows.
            if (!sourceIds.Contains(sourceId))
            {
                sourceIds.Add(sourceId);
                SetMetadata(ModelConstants.META_PUSH_TO_SOURCE_IDS, sourceIds);
            }
        }

        /// <summary>
        /// Adds the CRM source to the sources to push this record to.
        /// </summary>
        public void AddSfIdToPushToSourceId()
        {
            Source crm = SourcesProvider?.CurrentCrmSource;
            if (crm != null)
            {
                AddPushToSourceId(crm.Id);
            }
        }

        /// <summary>
        /// Removes the CRM source from the sources to push this record to.
        /// </summary>
        public void RemoveSfIdFromPushToSourceId()
        {
            Source crm = SourcesProvider?.CurrentCrmSource;
            List<int> sourceIds = GetPushToSourceId();
            // The metadata is rewritten only when the CRM id was really in the list.
            if (crm != null && sourceIds != null && sourceIds.Remove(crm.Id))
            {
                SetMetadata(ModelConstants.META_PUSH_TO_SOURCE_IDS, sourceIds);
            }
        }

        private List<int> GetSourceIds(string metadataKey)
        {
            return (GetMetadata(metadataKey) as JArray)?.ToObject<List<int>>();
        }

        #endregion

        #region Sync state

        /// <summary>
        /// Whether the record has local changes to sync.
        /// </summary>
        /// <returns>the needs-sync flag.</returns>
        public virtual bool? GetNeedsSync()
        {
            return _needsSync;
        }

        /// <summary>
        /// Sets whether the record has local changes to sync.
        /// </summary>
        /// <param name="value">needs-sync flag.</param>
        public void SetNeedsSync(bool? value)
        {
            _needsSync = value;
        }

        /// <summary>
        /// Gets the sync status of the record with the CRM.
        /// </summary>
        /// <returns>the sync status.</returns>
        public virtual RecordSyncStatus GetRecordSyncStatus()
        {
            return _recordSyncStatus;
        }

        /// <summary>
        /// Sets the sync status of the record with the CRM.
        /// </summary>
        /// <param name="status">sync status.</param>
        public void SetRecordSyncStatus(RecordSyncStatus status)
        {
            _recordSyncStatus = status;
        }

        /// <summary>
        /// Gets the code of the last sync error.
        /// </summary>
        /// <returns>the error code, or null.</returns>
        public string GetSyncErrorCode()
        {
            return _syncErrorCode;
        }

        /// <summary>
        /// Sets the code of the last sync error.
        /// </summary>
        /// <param name="code">error code.</param>
        public void SetSyncErrorCode(string code)
        {
            _syncErrorCode = code;
        }

        /// <summary>
        /// Gets the fields of the last sync error.
        /// </summary>
        /// <returns>the field names, or null.</returns>
        public List<string> GetSyncErrorFields()
        {
            // An unset list is returned as a new empty list, so callers never get null. Adding to
            // that list stores nothing.
            return _syncErrorFields ?? new List<string>();
        }

        /// <summary>
        /// Sets the fields of the last sync error.
        /// </summary>
        /// <param name="fields">field names.</param>
        public void SetSyncErrorFields(List<string> fields)
        {
            _syncErrorFields = fields;
        }

        /// <summary>
        /// Gets the message of the last sync error.
        /// </summary>
        /// <returns>the error message, or null.</returns>
        public string GetSyncErrorMessage()
        {
            return _syncErrorMessage;
        }

        /// <summary>
        /// Sets the message of the last sync error.
        /// </summary>
        /// <param name="message">error message.</param>
        public void SetSyncErrorMessage(string message)
        {
            _syncErrorMessage = message;
        }

        /// <summary>
        /// Whether the record is deleted.
        /// </summary>
        /// <returns>the tombstone flag.</returns>
        public bool? IsTombstoned()
        {
            return _tombstoned;
        }

        /// <summary>
        /// Sets whether the record is deleted.
        /// </summary>
        /// <param name="tombstoned">tombstone flag.</param>
        public void SetTombstoned(bool? tombstoned)
        {
            _tombstoned = tombstoned;
        }

        /// <summary>
        /// Gets the date of the last change made on this device.
        /// </summary>
        /// <returns>the date, or null.</returns>
        public DateTime? GetLastModifiedDate()
        {
            return _DeviceLastModifiedDate;
        }

        /// <summary>
        /// Sets the date of the last change made on this device.
        /// </summary>
        /// <param name="date">date.</param>
        public void SetLastModifiedDate(DateTime? date)
        {
            _DeviceLastModifiedDate = date;
        }

        /// <summary>
        /// Sets the date of the last change made on this device to now.
        /// </summary>
        public void SetLastModifiedDateToNow()
        {
            // UTC, so the stored date does not depend on the device's time zone.
            SetLastModifiedDate(DateTime.UtcNow);
        }

        #endregion

        #region Change tracking

        /// <summary>
        /// Registers a property change listener.
        /// </summary>
        /// <param name="listener">listener.</param>
        public void RegisterModelPropertyChangeListener(ModelPropertyChangeListener listener)
        {
            // Null and already-registered listeners are ignored, so each listener hears an event
            // once.
            if (listener != null && !PropertyChangeListeners.Contains(listener))
            {
                PropertyChangeListeners.Add(listener);
            }
        }

        /// <summary>
        /// Unregisters a property change listener.
        /// </summary>
        /// <param name="listener">listener.</param>
        /// <returns>true when it was registered.</returns>
        public bool UnRegisterModelPropertyChangeListener(ModelPropertyChangeListener listener)
        {
            return PropertyChangeListeners.Remove(listener);
        }

        /// <summary>
        /// Asks the listeners whether a property may change.
        /// </summary>
        /// <param name="key">property key.</param>
        /// <param name="value">new value.</param>
        /// <returns>true when every listener agrees.</returns>
        protected bool NotifyBeforePropertyChange(string key, object value)
        {
            // With no listeners this is true. Evaluation stops at the first listener that returns
            // false.
            return PropertyChangeListeners.All(listener => listener.OnBeforePropertyChange(key, value));
        }

        /// <summary>
        /// Tells the listeners and <see cref="PropertyChanged"/> that a property changed.
        /// </summary>
        /// <param name="key">property key.</param>
        protected void NotifyPropertyChanged(string key)
        {
            // Model listeners are told before PropertyChanged subscribers.
            foreach (ModelPropertyChangeListener listener in PropertyChangeListeners)
            {
                listener.OnPropertyChanged(key);
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
        }

        /// <summary>
        /// Whether a property or a child table changed since the record was loaded or the flag was reset.
        /// </summary>
        /// <returns>true when something changed.</returns>
        public bool AnyPropertiesChanged()
        {
            return _anyPropertiesChanged;
        }

        /// <summary>
        /// Resets the changed flag.
        /// </summary>
        public void ResetAnyPropertiesChanged()
        {
            _anyPropertiesChanged = false;
        }

        #endregion

        #region Load, save and search

        /// <summary>
        /// Called once the record and its child tables are loaded.
        /// </summary>
        /// <returns>the keys of the properties it updated.</returns>
        protected virtual List<string> AfterLoadFully()
        {
            // The default updates nothing and returns an empty list.
            return new List<string>();
        }

        /// <summary>
        /// Called before the record is saved.
        /// </summary>
        public virtual void BeforeSave()
        {
        }

        /// <summary>
        /// Gets the values to index for search: the properties as strings, without metadata and references.
        /// </summary>
        /// <returns>the values by key.</returns>
        public virtual Dictionary<string, object> ToSearch()
        {
            // Every non-metadata, non-reference property is converted to a string.
            return FieldCollection.Keys
                .Where(key => !key.StartsWith(SharedConstants.PREFIX_META) && !key.EndsWith(SharedConstants.SUFFIX_VELRIRIX))
                .ToDictionary(key => key, key => GetProperty(key, "string"));
        }

        #endregion

        #region Json

        /// <summary>
        /// Loads the record from the server's JSON.
        /// </summary>
        /// <param name="recordJson">the record.</param>
        public virtual void FromJson(JObject recordJson)
        {
            // A null record is ignored, and the changed flag is left as it was.
            if (recordJson == null)
            {
                return;
            }
            // The id is set first, for two reasons: properties created below pick it up, and the
            // tombstone check compares against it. The record is treated as saved because it came
            // from the server.
            SetRecordId((string)recordJson["id"], false);
            // Assigned directly so the server's id is kept as given instead of being regenerated
            // from source and remote id.
            _remoteId = (string)recordJson["remote_id"];
            // A missing or JSON-null value becomes null; a value that cannot convert to an int
            // throws.
            _version = (int?)recordJson["version"];
            _sourceId = (int?)recordJson["source_id"];

            JObject data = JsonUtils.GetAsJObject(recordJson, "data");
            if (data != null)
            {
                // Fields are merged into the existing bag. Keys absent from the JSON keep their
                // old values.
                foreach (JProperty field in data.Properties())
                {
                    // Values that TryFromJsonValue rejects, such as arrays of records, are
                    // skipped.
                    if (TryFromJsonValue(field.Value, out object value))
                    {
                        // SetField is called directly, so loading asks no listener and raises no
                        // event.
                        SetField(field.Name, value);
                    }
                }
                // The record type id is kept as a field and also read into its own slot. If the
                // key is absent, the previous value is kept.
                _recordTypeId = (string)data[SharedConstants.FIELD_RECORD_TYPE_ID] ?? _recordTypeId;
            }

            JObject metadata = JsonUtils.GetAsJObject(recordJson, "metadata");
            if (metadata != null)
            {
                foreach (JProperty meta in metadata.Properties())
                {
                    switch (meta.Name)
                    {
                        case ModelConstants.META_SYNC_STATUS:
                            // Matching ignores case. A missing or unrecognised status becomes
                            // Unknown, not None.
                            _recordSyncStatus = Enum.TryParse((string)meta.Value, true, out RecordSyncStatus status) ? status : RecordSyncStatus.Unknown;
                            break;
                        case ModelConstants.META_SYNC_ERROR_CODE:
                            _syncErrorCode = (string)meta.Value;
                            break;
                        case ModelConstants.META_SYNC_ERROR_MESSAGE:
                            _syncErrorMessage = (string)meta.Value;
                            break;
                        case ModelConstants.META_SYNC_ERROR_FIELDS:
                            // Takes either a JSON array or a comma-separated string; "a,,b" gives
                            // ["a", "b"] because empty entries are dropped.
                            _syncErrorFields = meta.Value is JArray fields
                                ? fields.ToObject<List<string>>()
                                : ((string)meta.Value)?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            break;
                        case ModelConstants.META_FEED_TOMBSTONE:
                            // The tombstone holds a record id and marks this record only when it
                            // equals this record's id, which is why the id is set first.
                            _tombstoned = (string)meta.Value == _recordId;
                            break;
                        default:
                            // Any other metadata key goes into the bag under the "_meta::" prefix.
                            if (TryFromJsonValue(meta.Value, out object value))
                            {
                                SetMetadata(meta.Name, value);
                            }
                            break;
                    }
                }
            }
            // Loading called SetField for every field, which set the changed flag; resetting it
            // leaves a freshly loaded record counted as unchanged.
            ResetAnyPropertiesChanged();
        }

        /// <summary>
        /// Writes the record as the server's JSON.
        /// </summary>
        /// <returns>the record.</returns>
        public virtual JObject ToJson()
        {
            var data = new JObject();
            var metadata = new JObject();
            foreach (KeyValuePair<string, ModelProperty> field in FieldCollection)
            {
                if (field.Key.StartsWith(SharedConstants.PREFIX_META))
                {
                    // The prefix is stripped so that "_meta::x" is written as metadata key "x".
                    metadata[DataUtils.RemovePrefix(field.Key, SharedConstants.PREFIX_META)] = ToJsonValue(field.Value);
                }
                else
                {
                    data[field.Key] = ToJsonValue(field.Value);
                }
            }
            if (_recordTypeId != null)
            {
                // Written after the loop, so it overwrites any bag field with the same key.
                data[SharedConstants.FIELD_RECORD_TYPE_ID] = _recordTypeId;
            }

            // The type comes from the object type only when the bag holds no type metadata.
            if (metadata[ModelConstants.META_TYPE] == null)
            {
                metadata[ModelConstants.META_TYPE] = GetSalesforceType();
            }
            // None is left out, and FromJson leaves an absent status as None, so None survives a
            // round trip.
            if (_recordSyncStatus != RecordSyncStatus.None)
            {
                metadata[ModelConstants.META_SYNC_STATUS] = _recordSyncStatus.ToString();
            }
            if (_syncErrorCode != null)
            {
                metadata[ModelConstants.META_SYNC_ERROR_CODE] = _syncErrorCode;
            }
            if (_syncErrorFields != null)
            {
                metadata[ModelConstants.META_SYNC_ERROR_FIELDS] = new JArray(_syncErrorFields);
            }
            if (_syncErrorMessage != null)
            {
                metadata[ModelConstants.META_SYNC_ERROR_MESSAGE] = _syncErrorMessage;
            }
            // Only a true flag is written, as the record's own id, which is the form FromJson
            // checks for.
            if (_tombstoned == true)
            {
                metadata[ModelConstants.META_FEED_TOMBSTONE] = _recordId;
            }

            return new JObject
            {
                ["id"] = _recordId,
                ["remote_id"] = GetRemoteId(),
                ["version"] = _version,
                ["source_id"] = _sourceId,
                ["data"] = data,
                ["metadata"] = metadata,
            };
        }

        /// <summary>
        /// Turns a JSON value into a value the property bag keeps; arrays of records belong to the child tables.
        /// </summary>
        private static bool TryFromJsonValue(JToken token, out object value)
        {
            switch (token)
            {
                case JObject jObject:
                    value = jObject;
                    return true;
                // The integer check must come before the general JValue case, or [1, 2] would
                // become strings. An empty array also matches here and becomes an empty List<int>.
                case JArray array when array.All(item => item.Type == JTokenType.Integer):
                    value = array.ToObject<List<int>>();
                    return true;
                // Scalar arrays that are not all integers, mixed ones included, become string
                // lists.
                case JArray array when array.All(item => item is JValue):
                    value = array.ToObject<List<string>>();
                    return true;
                case JValue jValue:
                    // A JSON null is accepted and stored as null.
                    value = jValue.Value;
                    return true;
                default:
                    // Arrays holding objects or nested arrays are rejected.
                    value = null;
                    return false;
            }
        }

        /// <summary>
        /// Turns a property into its JSON value.
        /// </summary>
        private static JToken ToJsonValue(ModelProperty property)
        {
            object value = property.GetValue(ModelConstants.PropertyDataType.Unset);
            if (value is float)
            {
                // the untyped read narrows decimals to float
                value = property.GetValue(ModelConstants.PropertyDataType.Double);
            }
            // JToken values such as JObject references are returned unchanged; other values are
            // converted, and null becomes a JSON null.
            return value == null ? JValue.CreateNull() : value as JToken ?? JToken.FromObject(value);
        }

        #endregion
    }
}
