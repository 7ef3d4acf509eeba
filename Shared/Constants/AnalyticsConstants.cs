/*
 * Holds fixed string names for analytics events. One nested set names the category an event
 * belongs to, and the other names the properties attached to an event. All are compile-time
 * constants, so every caller shares the same spelling.
 */
namespace Shared.Constants
{
    public class AnalyticsConstants
    {
        public static class Category
        {
            public const string CONTACT = "contacts";
            public const string SETTING = "settings";
            public const string ONBOARDING = "onboarding";
            public const string OPPORTUNITIES = "opportunities";
            public const string USERS = "users";
            public const string CUSTOM_OBJECT = "custom_objects";
        }

        public static class Property
        {
            public const string ORIGIN = "origin";
            public const string FIELD = "field";
            public const string MODE = "mode";
            public const string ACTION = "action";
            public const string ACTIVITY_TIMESTAMP = "activity_timestamp";
            public const string ACTIVITY_SOURCE = "activity_source";
            public const string CONTACT_TYPE = "contact_type";
            /// <summary>
            /// The JSON property is is_merged_contact, without the contact_ prefix that the
            /// constant name suggests, so use the constant rather than typing the literal.
            /// </summary>
            public const string CONTACT_IS_MERGED_CONTACT = "is_merged_contact";
        }
    }
}
