using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelraVia.Objects
{
    /// <summary>
    /// What a request of the Outlook add-in asks for.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestType
    {
        /// <summary>
        /// An event of the add-in: its <see cref="Request.EventAction"/> says which.
        /// </summary>
        Event,

        /// <summary>
        /// The label of the add-in's send button.
        /// </summary>
        SendButtonLabel
    }
}
