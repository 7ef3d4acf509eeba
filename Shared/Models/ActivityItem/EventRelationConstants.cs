/*
 * Holds the keys for event relation entries.
 */
namespace Shared.Models.ActivityItem
{
    public static class EventRelationConstants
    {
        public const string EVENT_RELATION_KEY_ID = "Id_velririx";
        public const string EVENT_RELATION_KEY_IS_PARENT = "IsParent";
        /// <summary>
        /// The value is "IsInvitee", not "IsAttendee", so match stored keys through the constant
        /// and not its name.
        /// </summary>
        public const string EVENT_RELATION_KEY_IS_ATTENDEE = "IsInvitee";

        public const string TYPE = "type";
        public const string IDENTIFIER = "identifier";
        public const string STATUS = "Status";
    }
}
