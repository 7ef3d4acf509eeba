/*
 * Describes the running device as a JSON object whose keys come from the JsonProperty attributes.
 * Platform and version default to the operating system values read when the instance is created,
 * while uuid, model and name stay null until set, and ToJson serializes whatever is present.
 */
using Newtonsoft.Json;
using System;

namespace Shared.Models
{
    public class DeviceInfo
    {
        [JsonProperty("_type")]
        public string SourceType { get; set; } = "device";

        [JsonProperty("platform")]
        public string Platform { get; set; } = Environment.OSVersion.Platform.ToString();

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("version")]
        public string VersionString { get; set; } = Environment.OSVersion.VersionString;

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public const string DefaultModel = "Windows";
        public const string DeviceUuid = "DEVICE_ID";
    }
}
