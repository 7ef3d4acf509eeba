/*
 * Wraps an opportunity record's JSON data so its fields can be read and written as typed values,
 * driven by the "Opportunity" metadata. GetValue maps each field's declared data type to a CLR
 * type: Unix seconds become DateTime, and JSON booleans or 0/1 integers become bool. SetValue goes
 * the other way, parsing strings by data type and turning dates back into Unix seconds before
 * storing them. A few system keys skip the data dictionary and come straight from the record's own
 * properties. References are resolved either from user entries cached in the record's AppData or
 * through a ReferenceObject lookup, and TinyReference carries the cached result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.Models;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;
using ViewModel.Models.Interface;

namespace ViewModel.Models.Opportunities
{
    /// <summary>
    /// Lightweight IReferenceable built from values that are already known, so a cached reference
    /// can be returned without a lookup; every getter returns its constructor argument unchanged.
    /// </summary>
    public class TinyReference : IReferenceable
    {
        private string _type;
        private string _identifier;
        private string _remoteId;
        private string _salesforceType;
        private string _displayName;

        public TinyReference(string type, string identifier, string remoteId, string salesforceType, string displayName)
        {
            _type = type;
            _identifier = identifier;
            _remoteId = remoteId;
            _salesforceType = salesforceType;
            _displayName = displayName;
        }

        /// <summary>
        /// Passes the display name first, then type and identifier; the two-argument
        /// ReferenceObject built in GetResolvedReferenceAsync takes only type and identifier.
        /// </summary>
        public ReferenceObject AsReferenceObject() => new ReferenceObject(_displayName, _type, _identifier);

        public string GetRecordId() => _identifier;

        public string GetRemoteId() => _remoteId;

        public string GetSalesforceType() => _salesforceType;

        public string GetDisplayName() => _displayName;
    }

    public class OpportunityModel : IFieldValueProvider
    {
        /// <summary>
        /// Not readonly because RefreshAsync swaps in the reloaded record; every other member reads
        /// through this field, so it always sees the current instance.
        /// </summary>
        private OpportunityLite _baseOpportunity;
        private readonly IServiceInteractions _serviceInteractions;
        private readonly IOpportunitiesAgent _agent;
        private readonly IReferenceProvider _referenceProvider;
        /// <summary>
        /// Looked up once in the constructor; its Fields map decides which keys get typed
        /// conversion in GetValue and SetValue.
        /// </summary>
        private readonly Shared.Metadata.MetadataObject _metadata;

        private readonly IVelririxLogger _logger;

        public OpportunityModel(OpportunityLite baseOpportunity, IServiceInteractions serviceInteractions)
        {
            _baseOpportunity = baseOpportunity;
            _serviceInteractions = serviceInteractions;
            _agent = _serviceInteractions.RepoProvider.Opportunities;
            _referenceProvider = _serviceInteractions.ReferenceProvider;
            _metadata = _serviceInteractions.MetadataProvider.GetObjectMetadata("Opportunity");
            _logger = _serviceInteractions.LogFactory.Create(this);
        }

        /// <summary>
        /// Keys known to the metadata are converted by their declared data type; unknown keys
        /// return whatever GetData yields, without conversion.
        /// </summary>
        public object GetValue(string key)
        {
            if (_metadata.Fields.TryGetValue(key, out var fieldInfo))
                return GetValue(key, fieldInfo.DataType);
            
            // fallback to plain data
            return _baseOpportunity.GetData(key);
        }

        /// <summary>
        /// The four system keys are answered from record properties before dataType is considered,
        /// so dataType is ignored for them. Any exception during conversion is logged and returned
        /// as null, so a failed read looks the same as an empty field to the caller.
        /// </summary>
        public object GetValue(string key, string dataType)
        {
            switch (key)
            {
                case "remote_id":
                    return _baseOpportunity.RemoteId;
                case "id":
                    return _baseOpportunity.Id;
                case "version":
                    return _baseOpportunity.Version;
                case "source_id":
                    return _baseOpportunity.Source;
            }

                try
                {
                    // Keys missing from the metadata count as nillable, so numeric reads for them
                    // use the nullable GetData overload.
                    var nillable = !_metadata.Fields.TryGetValue(key, out var fieldInfo) || fieldInfo.Nillable;
                    switch (dataType)
                    {
                        case "string":
                            return _baseOpportunity.GetData<string>(key);

                        case "boolean":
                            // Booleans may be stored as JSON true/false or as integers, where only
                            // 1 counts as true (0 or 2 give false); any other token type, or a
                            // missing key, yields null.
                            if (_baseOpportunity.Data.TryGetValue(key, out var jToken))
                            {
                                if (jToken.Type == JTokenType.Boolean)
                                    return jToken.ToObject<bool>();
                                if (jToken.Type == JTokenType.Integer)
                                    return jToken.ToObject<int>() == 1;
                            }
                            return null;

                        case "datetime":
                            // Stored as Unix seconds and shown in local time, e.g. 3600 becomes
                            // one hour after the epoch, converted to the machine's time zone.
                            var dtSecondsUtc = _baseOpportunity.GetData<long?>(key);
                            return dtSecondsUtc == null ? (DateTime?)null : DateTimeOffset.FromUnixTimeSeconds(dtSecondsUtc.Value).LocalDateTime;

                        case "int":
                            return nillable ? _baseOpportunity.GetData<int?>(key) : (int?)_baseOpportunity.GetData<int>(key);

                        case "date":
                            // Also Unix seconds, but read in UTC and cut to midnight, so the day
                            // does not shift with the local zone; e.g. 90000 (25 hours) gives the
                            // day after the epoch at 00:00.
                            var unixTime = _baseOpportunity.GetData<long?>(key);
                            return unixTime == null ? (DateTime?)null : DateTimeOffset.FromUnixTimeSeconds(unixTime.Value).UtcDateTime.Date;

                        case "double":
                            return nillable ? _baseOpportunity.GetData<double?>(key) : (double?)_baseOpportunity.GetData<double>(key);

                        case "currency":
                            return nillable ? _baseOpportunity.GetData<decimal?>(key) : (decimal?)_baseOpportunity.GetData<decimal>(key);

                        case "percent":
                            return nillable ? _baseOpportunity.GetData<double?>(key) : (double?)_baseOpportunity.GetData<double>(key);

                        default:
                            // Any other data type, including references and lists, is returned as
                            // GetData<object> produces it, without conversion.
                            return _baseOpportunity.GetData<object>(key);   // references and lists
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error getting field={key} value from json data, type={dataType}. Message = {ex.Message}", ex);
                    return null;
                }
        }
        
        public string MetaDataTypeName => "Opportunity";

        public bool IsSalesForce => true;

        public bool IsSalesforceEditable { get; set; }

        /// <summary>
        /// Unknown keys and null values are stored as given. Strings are parsed according to the
        /// field's metadata type, and typed values are stored by their runtime type, with dates
        /// turned into Unix seconds to match what GetValue reads back.
        /// </summary>
        public void SetValue(string key, object value)
        {
            if (!_metadata.Fields.TryGetValue(key, out var fieldInfo))
            {
                _baseOpportunity.SetData(key, value);
                return;
            }

            if (value == null)
            {
                _baseOpportunity.SetData(key, value);
                return;
            }

            if (value is string s)
            {
                // An empty string clears the field to null instead of reaching the numeric parses
                // below.
                if (string.IsNullOrEmpty(s))
                {
                    _baseOpportunity.SetData<object>(key, null);
                    return;
                }

                switch (fieldInfo.DataType)
                {
                    case "boolean":
                        // Boolean strings must be integers: "1" stores true, "0" or "5" stores
                        // false, and "true" throws FormatException, which is not caught in this
                        // method.
                        _baseOpportunity.SetData(key, int.Parse(s) == 1);
                        break;
                    case "double":
                    case "currency":
                        // Double and currency strings are both parsed as decimal using the current
                        // culture, e.g. "12.5" stores 12.5m.
                        _baseOpportunity.SetData(key, decimal.Parse(s));
                        break;
                    case "int":
                        _baseOpportunity.SetData(key, int.Parse(s));
                        break;
                    case "datetime":
                    case "date":
                        // Date strings must already hold Unix seconds, e.g. "86400", and are
                        // stored as a long without conversion.
                        _baseOpportunity.SetData(key, long.Parse(s));
                        break;
                    case "reference":
                        _baseOpportunity.SetData(key, value);
                        break;
                    default:
                        _baseOpportunity.SetData(key, s);
                        break;
                }

                return;
            }

            // put back numbers or dates
            switch (value)
            {
                case int i:
                    _baseOpportunity.SetData(key, i);
                    return;

                case double d:
                    _baseOpportunity.SetData(key, d);
                    return;

                case decimal dec:
                    _baseOpportunity.SetData(key, dec);
                    return;

                case DateTime dt:
                    // For date fields the calendar day is taken as UTC midnight, matching the UTC
                    // read in GetValue. Datetime values go through DateTimeOffset, so a Local or
                    // Unspecified DateTime is converted using the local offset.
                    _baseOpportunity.SetData(key, fieldInfo.DataType == "date" ? new DateTimeOffset(DateTime.SpecifyKind(dt.Date, DateTimeKind.Utc)).ToUnixTimeSeconds() : new DateTimeOffset(dt).ToUnixTimeSeconds());
                    break;

                case DateTimeOffset dto:
                    // A DateTimeOffset carries its own offset, so the stored seconds mark the
                    // exact instant.
                    _baseOpportunity.SetData(key, dto.ToUnixTimeSeconds());
                    break;

                case bool b:
                    _baseOpportunity.SetData(key, b);
                    break;

                default:
                    _baseOpportunity.SetData(key, value);
                    break;
            }
        }

        /// <summary>
        /// Reloads the record by Id and replaces the wrapped instance, so values set on the
        /// previous instance are no longer seen by this model.
        /// </summary>
        public async Task RefreshAsync()
        {
            _baseOpportunity = await _agent.Get(_baseOpportunity.Id);
        }

        /// <summary>
        /// A record still flagged with NeedsSync equal to 1 reports Pushing, whatever its stored
        /// status; otherwise the stored status text is parsed.
        /// </summary>
        public RecordSyncStatus GetRecordSyncStatus()
        {
            if (1 == _baseOpportunity.NeedsSync)
                return RecordSyncStatus.Pushing;
            else
                return ParseRecordSyncStatus(_baseOpportunity.SyncStatus);
        }

        /// <summary>
        /// Returns null when the field holds no reference or when resolving it throws. User
        /// references are served first from the record's AppData "References" entry keyed
        /// "type::identifier", which avoids a lookup. Other types, and users with no cached entry,
        /// are resolved through a ReferenceObject using the client service provider.
        /// </summary>
        public async Task<IReferenceable> GetResolvedReferenceAsync(string fieldName, IClientServiceProvider csp = null)
        {
            var reference = _baseOpportunity.GetReference(fieldName);

            if (reference == null)
                return null;

            string type = reference[@"type"].ToString();
            string identifier = reference[@"identifier"].ToString();

            if (type == SharedConstants.META_USER)
            {
                var key = $"{type}::{identifier}";
                // The null-conditional covers a missing References object. A cached entry must
                // still contain remoteId and salesforceType, because those are read without a null
                // check, while displayName may be absent.
                var appDataRef = _baseOpportunity.AppData["References"]?[key];

                if (appDataRef != null) 
                    return new TinyReference(
                        type,
                        identifier,
                        appDataRef[@"remoteId"].ToString(),
                        appDataRef[@"salesforceType"].ToString(),
                        appDataRef[@"displayName"]?.ToString());
            }

            try
            {
                var result =  new ReferenceObject(type, identifier);
                result.SetClientServiceCallbacks(_serviceInteractions.ClientServiceProvider);
                // Resolution errors are logged and reported as null, the same result as a field
                // with no reference.
                return await result.GetReference(true);
            }
            catch (Exception e)
            {
                _logger.Error($"Error resolving reference {type}:{identifier}", e);
                return null;
            }
        }

        /// <summary>
        /// Built from the wrapped record's Id alone, with no display name.
        /// </summary>
        public ReferenceObject AsReferenceObject()
        {
            return new ReferenceObject("Opportunity", _baseOpportunity.Id);
        }

        /// <summary>
        /// Each call creates a new list-item view model wrapping the current record.
        /// </summary>
        public OpportunityListItemVm GetListViewItem() => new OpportunityListItemVm(_baseOpportunity);

        /// <summary>
        /// Compares the stored text with the enum names exactly and case-sensitively, e.g.
        /// "Created" gives Created; null, empty or unrecognised text falls back to NA.
        /// </summary>
        private static RecordSyncStatus ParseRecordSyncStatus(string data)
        {
            if (string.IsNullOrEmpty(data))
                return RecordSyncStatus.NA;

            foreach (var value in new[]{RecordSyncStatus.Updated, RecordSyncStatus.Created, RecordSyncStatus.NA, RecordSyncStatus.Pushing, RecordSyncStatus.Deleted, RecordSyncStatus.Deleting})
            {
                if (value.ToString() == data)
                    return value;
            }

            return RecordSyncStatus.NA;
        }
    }
}
