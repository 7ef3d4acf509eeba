/*
 * Represents an opportunity as three JSON objects: Data holds the record fields, ServerMetadata
 * holds the server type, sync status and contact roles, and AppData holds local state such as
 * references, sync flags and change tracking. Typed properties read and write keys in these
 * objects rather than storing values of their own. Assigning Data hooks its change events, so each
 * later field edit sets Modified and adds the key to ModifiedProperties, both kept in AppData.
 * CreateEmpty and FromJson make sure all three objects exist before properties are used.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Constants;

namespace Shared.Models.Model
{
    public class OpportunityLite : IVelririxObject
    {
        /// <summary>
        /// Backing store for Data; the setter also subscribes to its change events.
        /// </summary>
        private JObject _data;
        /// <summary>
        /// Read at each change event, so TrackChanges(false) suppresses marking without unhooking
        /// the handler.
        /// </summary>
        private bool _trackChanges = true;

        /// <summary>
        /// Starts with empty Data, metadata typed "Opportunity", and an AppData holding an empty
        /// References object that OwnerName looks up.
        /// </summary>
        public static OpportunityLite CreateEmpty()
        {
            return new OpportunityLite
            {
                Data = new JObject(),
                ServerMetadata = new JObject { ["type"] = "Opportunity" },
                AppData = new JObject
                {
                    ["References"] = new JObject()
                }
            };
        }

        /// <summary>
        /// Deserializing sets Data through its setter, so tracking is attached. Any of the three
        /// objects missing from the JSON is replaced with a default, so later property access does
        /// not hit null. Unlike the JObject overload, CompanyRecordId is not filled here.
        /// </summary>
        public static OpportunityLite FromJson(string json)
        {
            var opp = JsonConvert.DeserializeObject<OpportunityLite>(json);

            if (opp.Data == null)
            {
                opp.Data = new JObject();
            }

            if (opp.ServerMetadata == null)
            {
                opp.ServerMetadata = new JObject {["type"] = "Opportunity"};
            }

            if (opp.AppData == null)
            {
                opp.AppData = new JObject();
            }

            return opp;
        }

        /// <summary>
        /// Same defaults as the string overload, then copies the account's identifier into
        /// CompanyRecordId.
        /// </summary>
        public static OpportunityLite FromJson(JObject json)
        {
            var opp = json.ToObject<OpportunityLite>();
            if (opp.Data == null)
            {
                opp.Data = new JObject();
            }

            if (opp.ServerMetadata == null)
            {
                opp.ServerMetadata = new JObject {["type"] = "Opportunity"};
            }

            if (opp.AppData == null)
            {
                opp.AppData = new JObject();
            }

            // The account field holds a reference object; for example {"identifier":"a1"} yields
            // CompanyRecordId "a1". It is stored in AppData, so it does not count as a
            // modification.
            var account = opp.Data[SharedConstants.FIELD_ACCOUNTID_VELRIRIX]?.ToObject<JObject>();
            if (account != null)
            {
                opp.CompanyRecordId = account["identifier"].ToString();
            }

            return opp;
        }

        public JObject ToJson()
        {
            // Drops app_data so local state such as references and modification flags stays out of
            // this form; ToAppJson keeps it.
            var json = JObject.FromObject(this);
            json.Remove("app_data");
            return json;
        }

        public JObject ToAppJson()
        {
            return JObject.FromObject(this);
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("remote_id")]
        public string RemoteId { get; set; }

        [JsonProperty("source_id")]
        public int Source { get; set; }

        [JsonProperty("source_type")]
        public string SourceType { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("data")]
        public JObject Data
        {
            get => _data;
            // The handler is attached to each JObject assigned and fires only for changes made
            // after assignment, not for the values it already held.
            set
            {
                _data = value;
                if (_data == null)
                {
                    return;
                }

                _data.PropertyChanged += (sender, args) =>
                {
                    if (!_trackChanges)
                    {
                        return;
                    }

                    // Needs AppData to exist, since Modified and ModifiedProperties write into it.
                    Modified = true;
                    var mods = ModifiedProperties;
                    // A key already listed is not added again, so the array holds each changed key
                    // once, in first-change order.
                    if (mods.Any(x => x == args.PropertyName))
                    {
                        return;
                    }

                    // The array is rebuilt and written back because the getter returns a fresh
                    // copy read from AppData.
                    var list = new System.Collections.Generic.List<string>(mods) { args.PropertyName };
                    ModifiedProperties = list.ToArray();
                };
            }
        }

        [JsonProperty("metadata")]
        public JObject ServerMetadata { get; set; }

        [JsonProperty("app_data")]
        public JObject AppData { get; set; }

        [JsonIgnore]
        public string Division
        {
            get => GetData<string>("Division__s");
            set
            {
                // A null or empty value leaves the current division in place instead of clearing
                // it.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                Data["Division__s"] = value;
            }
        }

        [JsonIgnore]
        public string RecordTypeId
        {
            get => GetData<string>("RecordTypeId");
            set => Data["RecordTypeId"] = value;
        }

        /// <summary>
        /// Dates are held as long values exactly as stored in Data; no conversion is done here.
        /// </summary>
        [JsonIgnore]
        public long? LastModifiedDate
        {
            get => GetData<long?>("LastModifiedDate");
            set => Data["LastModifiedDate"] = value;
        }

        [JsonIgnore]
        public bool? IsWon
        {
            get => GetData<bool?>("IsWon");
            set => Data["IsWon"] = value;
        }

        [JsonIgnore]
        public bool? IsClosed
        {
            get => GetData<bool?>("IsClosed");
            set => Data["IsClosed"] = value;
        }

        [JsonIgnore]
        public long? CloseDate
        {
            get => GetData<long?>("CloseDate");
            set => Data["CloseDate"] = value;
        }

        [JsonIgnore]
        public decimal? Amount
        {
            get => GetData<decimal?>("Amount");
            set => Data["Amount"] = value;
        }

        [JsonIgnore]
        public decimal? ExpectedRevenue
        {
            get => GetData<decimal?>("ExpectedRevenue");
            set => Data["ExpectedRevenue"] = value;
        }

        [JsonIgnore]
        public double? Probability
        {
            get => GetData<double?>("Probability");
            set => Data["Probability"] = value;
        }

        [JsonIgnore]
        public double? Quantity
        {
            get => GetData<double?>("TotalOpportunityQuantity");
            set => Data["TotalOpportunityQuantity"] = value;
        }

        [JsonIgnore]
        public string NextStep
        {
            get => GetData<string>("NextStep");
            set => Data["NextStep"] = value;
        }

        [JsonIgnore]
        public string Name
        {
            get => GetData<string>("Name");
            set => Data["Name"] = value;
        }

        [JsonIgnore]
        public string ForecastCategory
        {
            get => GetData<string>(SharedConstants.FIELD_FORECAST_CATEGORY_NAME);
            set => Data[SharedConstants.FIELD_FORECAST_CATEGORY_NAME] = value;
        }

        [JsonIgnore]
        public string LeadSource
        {
            get => GetData<string>("LeadSource");
            set => Data["LeadSource"] = value;
        }

        [JsonIgnore]
        public string Description
        {
            get => GetData<string>("Description");
            set => Data["Description"] = value;
        }

        [JsonIgnore]
        public string OpportunityType
        {
            get => GetData<string>("Type");
            set => Data["Type"] = value;
        }

        [JsonIgnore]
        public string StageName
        {
            get => GetData<string>(SharedConstants.FIELD_STAGE_NAME);
            set => Data[SharedConstants.FIELD_STAGE_NAME] = value;
        }

        /// <summary>
        /// Kept in AppData, so changing it neither touches record fields nor marks the record
        /// modified.
        /// </summary>
        [JsonIgnore]
        public string CompanyRecordId
        {
            get => AppData["CompanyRecordId"]?.ToObject<string>();
            set => AppData["CompanyRecordId"] = value;
        }

        [JsonIgnore]
        public string AccountName
        {
            get => AppData["AccountName"]?.ToObject<string>();
            set => AppData["AccountName"] = value;
        }

        [JsonIgnore]
#pragma warning disable CA1031 // Do not catch general exception types
        public string OwnerName
        {
            get
            {
                try
                {
                    var owner = Data[SharedConstants.FIELD_OWNERID_VELRIRIX];
                    var ownerType = owner["type"]?.ToString();
                    var ownerIdentifier = owner["identifier"]?.ToString();

                    // The owner is looked up by "type::identifier". For example, type "User" and
                    // identifier "abc" give the key "User::abc", and the displayName entry under
                    // that key in AppData References is returned.
                    var referenceKey = ownerType + "::" + ownerIdentifier;

                    return AppData["References"]?[referenceKey]?["displayName"]?.ToString();
                }
                catch (Exception)
                {
                    // Any failure, such as a missing owner field, yields null instead of an
                    // exception.
                    return null;
                }
            }
        }
#pragma warning restore CA1031 // Do not catch general exception types

        [JsonIgnore]
        public bool IsMine
        {
            // A missing key reads as false; NeedsSync below gives 0 the same way.
            get => AppData["IsMine"]?.ToObject<bool>() ?? false;
            set => AppData["IsMine"] = value;
        }

        [JsonIgnore]
        public int NeedsSync
        {
            get => AppData["NeedsSync"]?.ToObject<int>() ?? 0;
            set => AppData["NeedsSync"] = value;
        }

        [JsonIgnore]
        public bool FullyLoaded
        {
            get => AppData["FullyLoaded"]?.ToObject<bool>() ?? false;
            set => AppData["FullyLoaded"] = value;
        }

        [JsonIgnore]
        public bool Modified
        {
            get => AppData["Modified"]?.ToObject<bool>() ?? false;
            set => AppData["Modified"] = value;
        }

        [JsonIgnore]
        public string[] ModifiedProperties
        {
            // A missing entry reads as an empty array, never null.
            get => AppData["ModifiedProperties"]?.ToObject<string[]>() ?? new string[0];
            set => AppData["ModifiedProperties"] = JArray.FromObject(value);
        }

        [JsonIgnore]
        public string SyncErrorCode
        {
            // Sync state lives in the server metadata, so ToJson keeps it while dropping AppData.
            get => ServerMetadata["sync_error_code"]?.ToString();
            set => ServerMetadata["sync_error_code"] = value;
        }

        [JsonIgnore]
        public string SyncErrorMessage
        {
            get => ServerMetadata["sync_error_message"]?.ToString();
            set => ServerMetadata["sync_error_message"] = value;
        }

        [JsonIgnore]
        public string[] SyncErrorFields
        {
            // Unlike ModifiedProperties, a missing entry reads as null here.
            get => ServerMetadata["sync_error_fields"]?.ToObject<string[]>();
            set => ServerMetadata["sync_error_fields"] = JArray.FromObject(value);
        }

        [JsonIgnore]
        public string SyncStatus
        {
            get => ServerMetadata["sync_status"]?.ToString();
            set => ServerMetadata["sync_status"] = value;
        }

        [JsonIgnore]
        public OpportunityRoleLite[] Roles
        {
            get
            {
                // A missing or empty contact_roles entry gives null rather than an empty array;
                // its entries map onto OpportunityRoleLite.
                var roles = ServerMetadata["contact_roles"];
                return roles != null && roles.HasValues ? roles.ToObject<OpportunityRoleLite[]>() : null;
            }
            set => ServerMetadata["contact_roles"] = JArray.FromObject(value);
        }

        public string ModelType => "Opportunity";

        /// <summary>
        /// Returns the value from Data as a plain object, or null when the key is absent.
        /// </summary>
        public object GetValue(string key)
        {
            return GetData(key);
        }

        public object GetValue(string key, string dataType)
        {
            return GetData(key);
        }

        public void SetValue(string key, object value)
        {
            SetData(key, value);
        }

        /// <summary>
        /// An absent key gives default(T), for instance null for string or long? and 0 for int. A
        /// new serializer set to parse floats as double is created on each call.
        /// </summary>
        public T GetData<T>(string key)
        {
            var pair = Data.TryGetValue(key, out var data);
            return !pair ? default : data.ToObject<T>(JsonSerializer.Create(new JsonSerializerSettings
            {
                FloatParseHandling = FloatParseHandling.Double
            }));
        }

        public object GetData(string key)
        {
            var pair = Data.TryGetValue(key, out var data);
            return !pair ? null : data.ToObject<object>();
        }

        /// <summary>
        /// A null value is written as a null token, so the key stays present. The write goes
        /// through Data, so it is tracked like any other edit.
        /// </summary>
        public void SetData<T>(string key, T value)
        {
            Data[key] = value != null ? JToken.FromObject(value) : null;
        }

        /// <summary>
        /// Only affects events raised while off; existing Modified and ModifiedProperties values
        /// are left as they are.
        /// </summary>
        public void TrackChanges(bool track)
        {
            _trackChanges = track;
        }

        /// <summary>
        /// Resets both tracking entries in AppData without changing Data, so edited values remain.
        /// </summary>
        public void ClearModificationTracking()
        {
            ModifiedProperties = new string[0];
            Modified = false;
        }

        public JObject GetReference(string key)
        {
            // The key match ignores case under the current culture, so "accountid" finds
            // "AccountId"; returns null when the key is absent.
            var pair = Data.TryGetValue(key, StringComparison.CurrentCultureIgnoreCase, out var data);
            return pair ? data.ToObject<JObject>() : null;
        }
    }
}
