/*
 * Holds the keys for an event invitee's entries and the invitee response states.
 */
namespace Shared.Models.ActivityItem
{
    public static class EventInviteeConstants
    {
        public const string EVENT_INVITEE_KEY_NAME = "Name";
        public const string EVENT_INVITEE_KEY_EMAIL = "Email";
        public const string EVENT_INVITEE_KEY_STATUS = "Status";
        public const string EVENT_INVITEE_KEY_IS_ORGANIZER = "IsOrganizer";
        /// <summary>
        /// This is the same string, "Id_velririx", as EventRelationConstants.EVENT_RELATION_KEY_ID.
        /// </summary>
        public const string EVENT_INVITEE_KEY_ID = "Id_velririx";
        public const string EVENT_INVITEE_KEY_SOURCE_ID = "SourceIdBean";

        public enum InviteeStatus
        {
            /// <summary>
            /// Unknown is 0, so an unset InviteeStatus reads as Unknown.
            /// </summary>
            Unknown = 0,
            NoResponse = 1,
            Tentative = 2,
            Accepted = 3,
            Declined = 4,
            Invited = 5,
        }
    }
}
