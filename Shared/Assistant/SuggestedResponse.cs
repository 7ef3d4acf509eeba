/*
 * Holds a suggested reply as a value and a type. The one-argument constructor sets the type to
 * "text", while the parameterless one leaves both null.
 */
namespace Shared.Assistant
{
    public class SuggestedResponse
    {
        private const string DEFAULT_TYPE = "text";

        public string Type { get; set; }

        public string Value { get; set; }

        public SuggestedResponse(string Value)
        {
            this.Value = Value;
            Type = DEFAULT_TYPE;
        }

        public SuggestedResponse(string Value, string Type)
        {
            this.Value = Value;
            this.Type = Type;
        }

        public SuggestedResponse()
        { }
    }
}
