/*
 * Phone entry exchanged as JSON, with a normalized form that strips common formatting so numbers
 * can be compared.
 */
using Newtonsoft.Json;

namespace Shared.Models.Abstract
{
  public class AmoPhone
  {
    [JsonProperty("key", NullValueHandling = NullValueHandling.Ignore)]
    public string Key { get; set; }

    [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
    public string Label { get; set; }

    [JsonProperty("value")] public string Value { get; set; }

    /// <summary>
    /// Trims, removes spaces, hyphens, commas, plus signs and parentheses, then upper-cases: "+1
    /// (555) 123-45,67" becomes "15551234567" and "555 x12" becomes "555X12"; a null Value gives
    /// null.
    /// </summary>
    [JsonIgnore]
    public string Normalized => Value?.Trim().Replace(" ", string.Empty).Replace("-", string.Empty)
      .Replace(",", string.Empty)
      .Replace("+", string.Empty)
      .Replace("(", string.Empty).Replace(")", string.Empty).ToUpperInvariant();
  }
}
