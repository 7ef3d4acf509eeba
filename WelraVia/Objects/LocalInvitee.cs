namespace WelraVia.Objects
{
    /// <summary>
    /// An attendee of an <see cref="OutlookEvent"/>, with the keys of the program's event invitees.
    /// </summary>
    public class LocalInvitee
    {
        /// <summary>
        /// The display name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The e-mail address.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// The response: NoResponse, Tentative, Accepted, Declined or Invited.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Whether this attendee organizes the event.
        /// </summary>
        public bool IsOrganizer { get; set; }
    }
}
