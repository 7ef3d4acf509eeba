/*
 * Extra values for a picklist entry. ToAppMetadata copies them onto PicklistItem, naming
 * Probability as DefaultProbability, and uses false, 0 or null when the whole object is absent.
 */
using Newtonsoft.Json;

namespace Shared.Metadata.EvleVex
{
    public class VelririxPicklistAuxiliaryValues
    {
		[JsonProperty("IsClosed")]
		public bool IsClosed { get; set; }

		[JsonProperty("IsDefaultClosed")]
		public bool IsDefaultClosed { get; set; }

		[JsonProperty("Probability")]
		public double Probability { get; set; }

		[JsonProperty("ForecastCategory")]
		public string ForecastCategory { get; set; }

		[JsonProperty("forecastCategoryName")]
		public string ForecastCategoryName { get; set; }

		[JsonProperty("IsWon")]
		public bool IsWon { get; set; }
	}
}
