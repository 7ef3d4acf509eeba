/*
 * Describes one data source as deserialised by Json.NET, mapping keys such as _id, _type, user_id
 * and uuid onto properties. The Is methods compare SourceType with fixed lower-case names,
 * case-sensitively, so a null or differently cased type matches none of them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Shared.Models
{
    public class Source
    {
        [JsonProperty("id")]
        public string DomainIdentifier { get; set; }
        [JsonProperty("user_id")]
        public string UserId { get; set; }
        // velririx id for source
        [JsonProperty("_id")]
        public int Id { get; set; }
        // type of source:salesforce, evlevex, exchange, device
        [JsonProperty("_type")]
        public string SourceType { get; set; }
        [JsonProperty("field_metadata")]
        public object FieldMetadataRaw { get; set; }
        [JsonProperty("instance_url")]
        public string InstanceUrl { get; set; }
        [JsonProperty("meeting_url")]
        public string MeetingUrl { get; set; }
        [JsonProperty("auth_error")]
        public bool AuthError { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("settings")]
        public SourceSettings Settings { get; set; }
        // user's device id
        [JsonProperty("uuid")]
        public string DeviceId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("model")]
        public string Model { get; set; }
        [JsonProperty("debug_is_mock_source")]
        public bool IsMockSource { get; set; }

        public Source()
        {

        }

        /// <summary>
        /// Sets only the id and the type. Every other property keeps its default value.
        /// </summary>
        public Source(int id, string type)
        {
            Id = id;
            SourceType = type;
        }

        public bool IsSalesforce()
        {
            // The literal comes first, so a null SourceType gives false instead of throwing.
            return "salesforce".Equals(SourceType);
        }

        public bool IsSyriVex()
        {
            return "syrivex".Equals(SourceType);
        }

        public bool IsEvleVex()
        {
            return "evlevex".Equals(SourceType);
        }

        public bool IsDevice()
        {
            return "device".Equals(SourceType);
        }

        public bool IsExchange()
        {
            return "exchange".Equals(SourceType);
        }

        private static int? NullableIntFromJson(JToken value)
        {
            // Empty text gives null. Any other text must be an integer or int.Parse throws; for
            // example, "17" gives 17.
            return (!string.IsNullOrEmpty(value.ToString())) ? int.Parse(value.ToString()) : (int?)null;
        }

    }
}
