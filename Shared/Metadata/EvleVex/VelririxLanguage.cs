/*
 * Holds an object's singular and plural display labels, read from JSON.
 */
using Newtonsoft.Json;

namespace Shared.Metadata.EvleVex
{
    public class VelririxLanguage
    {
		[JsonProperty("label")]
		public string Label { get; set; }

		[JsonProperty("pluralLabel")]
		public string PluralLabel { get; set; }
	}
}
