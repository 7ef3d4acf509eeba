using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelraVia.Objects
{
    /// <summary>
    /// Why the program did not handle a request.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ErrorCode
    {
        /// <summary>
        /// No error.
        /// </summary>
        Ok,

        /// <summary>
        /// The program isn't ready (no user logged in, or still starting): try later.
        /// </summary>
        ServiceNotInWorkingState,

        /// <summary>
        /// The request isn't one the program understands.
        /// </summary>
        InvalidRequestProtocol,

        /// <summary>
        /// What the request asks for isn't there yet.
        /// </summary>
        ResourceNotYetAvailable,

        /// <summary>
        /// The program failed while handling the request.
        /// </summary>
        InternalError
    }
}
