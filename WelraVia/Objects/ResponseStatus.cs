using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelraVia.Objects
{
    /// <summary>
    /// Whether the program handled a request.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResponseStatus
    {
        /// <summary>
        /// Handled.
        /// </summary>
        Success,

        /// <summary>
        /// Not handled: <see cref="Response.ErrorCode"/> says why.
        /// </summary>
        Error
    }
}
