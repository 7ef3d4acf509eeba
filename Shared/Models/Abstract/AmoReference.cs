/*
 * Typed pointers to another record: a type name plus an identifier, and a relationship that also
 * carries its own key and parent.
 */
using Newtonsoft.Json;

namespace Shared.Models.Abstract
{
  public class AmoReference
  {
    [JsonProperty("type")] public string Type;

    [JsonProperty("identifier")] public string Identifier;
  }

  public class AmoRelationship : AmoReference
  {
    [JsonProperty("key")] public string Key;

    [JsonProperty("parent")] public string Parent;
  }
}
