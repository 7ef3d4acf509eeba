/*
 * Address record exchanged as JSON, where unset optional parts are left out when serialized, and
 * Hash gives a lower-cased key built from its text parts.
 */
using Newtonsoft.Json;

namespace Shared.Models.Abstract
{
  public class AmoAddress
  {
    [JsonProperty("key")] public string Key { get; set; }

    [JsonProperty("Street", NullValueHandling = NullValueHandling.Ignore)]
    public string Street { get; set; }

    [JsonProperty("City", NullValueHandling = NullValueHandling.Ignore)]
    public string City { get; set; }

    [JsonProperty("State", NullValueHandling = NullValueHandling.Ignore)]
    public string State { get; set; }

    [JsonProperty("PostalCode", NullValueHandling = NullValueHandling.Ignore)]
    public string PostalCode { get; set; }

    [JsonProperty("Country", NullValueHandling = NullValueHandling.Ignore)]
    public string Country { get; set; }

    [JsonProperty("Longitude", NullValueHandling = NullValueHandling.Ignore)]
    public double? Longitude { get; set; }

    [JsonProperty("Latitude", NullValueHandling = NullValueHandling.Ignore)]
    public double? Latitude { get; set; }

    /// <summary>
    /// Parts are joined with no separator in the order Street, City, State, Country, PostalCode,
    /// and null parts add nothing, so Street "1 Main St" with City "Oslo" gives "1 main stoslo";
    /// Key and the coordinates play no part.
    /// </summary>
    [JsonIgnore] public string Hash => (Street + City + State + Country + PostalCode).ToLowerInvariant();
  }
}
