/*
 * Assistant command read from JSON: the "intent" name and its raw "args" object.
 */
namespace Shared
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class AssistantCommand
    {
        [JsonProperty("intent")]
        public string Intent { get; set; }

        [JsonProperty("args")]
        public JObject Args { get; set; }
    }
}
