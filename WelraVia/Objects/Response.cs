using Newtonsoft.Json.Linq;

namespace WelraVia.Objects
{
    /// <summary>
    /// The program's answer to a <see cref="Request"/>, sent back over the pipe as one line of JSON.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Whether the request was handled.
        /// </summary>
        public ResponseStatus Status { get; set; }

        /// <summary>
        /// Why not, or <see cref="ErrorCode.Ok"/>.
        /// </summary>
        public ErrorCode ErrorCode { get; set; }

        /// <summary>
        /// A text for the add-in's log or its user.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// What the request asked for, if anything.
        /// </summary>
        public JObject Data { get; set; }
    }
}
