/*
 * Holds downloaded metadata in two maps keyed by name; GetMetadataFor checks FieldMetadata first
 * and SetupMetadata second.
 */
using System.Collections.Generic;

namespace Shared.Metadata
{
    public class Metadata
    {
        public const int SupportedVersion = 19;

        public int DownloadedVersion { get; set; }

        public string LastUpdated { get; set; }

        public Dictionary<string, int> DivisionMap { get; set; }

        public Dictionary<string, MetadataObject> SetupMetadata { get; set; }

        public Dictionary<string, MetadataObject> FieldMetadata { get; set; }

        public MetadataObject GetMetadataFor(string key) {
            var res = FieldMetadata.TryGetValue(key, out var result);
            if (res)
                return result;

            // Parsed as (TryGetValue ?? false) ? result : null, so a null SetupMetadata and a
            // missing key both give null.
            return SetupMetadata?.TryGetValue(key, out result) ?? false ? result: null;
        }
    }
}
