/*
 * Extends PicklistItemBase with controlling values, copied to ValidFor, and with auxiliary values
 * that ToAppMetadata reads.
 */
using Newtonsoft.Json;

namespace Shared.Metadata.EvleVex
{
    public class VelririxPicklistItem : PicklistItemBase
    {
		[JsonProperty("controllingValues")]
		public string[] ControllingValues { get; set; }

		[JsonProperty("auxiliaryValues")]
		public VelririxPicklistAuxiliaryValues AuxiliaryValues {get; set;}
	}
}
