/*
 * Holds a field's controllingField value, read from JSON by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Shared.Metadata.EvleVex
{
    public class VelririxFieldAttrs
    {
		[JsonProperty("controllingField")]
		public string Controller { get; set; }
	}
}
