using Newtonsoft.Json.Linq;

namespace WelraVia.Objects
{
    /// <summary>
    /// A request of the Outlook add-in to the program, sent over the pipe as one line of JSON.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// What the request asks for.
        /// </summary>
        public RequestType RequestType { get; set; }

        /// <summary>
        /// For an event, which one (<see cref="EventAction.SendToCRM"/> or <see cref="EventAction.LogException"/>).
        /// </summary>
        public string EventAction { get; set; }

        /// <summary>
        /// The CRM action id of the appointment, when it has one.
        /// </summary>
        public string ActionId { get; set; }

        /// <summary>
        /// The event's data: an <see cref="OutlookEvent"/> or an <see cref="OutlookExceptionData"/>.
        /// </summary>
        public JObject Data { get; set; }
    }
}
