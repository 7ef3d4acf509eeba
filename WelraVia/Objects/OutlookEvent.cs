using System.Collections.Generic;

namespace WelraVia.Objects
{
    /// <summary>
    /// An Outlook appointment that the add-in sends to the CRM.
    /// </summary>
    public class OutlookEvent
    {
        /// <summary>
        /// The subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The body text.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The location.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// The start, in Unix milliseconds.
        /// </summary>
        public long StartDateTime { get; set; }

        /// <summary>
        /// The end, in Unix milliseconds.
        /// </summary>
        public long EndDateTime { get; set; }

        /// <summary>
        /// Whether it lasts all day.
        /// </summary>
        public bool IsAllDayEvent { get; set; }

        /// <summary>
        /// The organizer and the attendees.
        /// </summary>
        public List<LocalInvitee> LocalInvitees { get; set; }
    }
}
