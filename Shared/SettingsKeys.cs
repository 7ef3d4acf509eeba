/*
 * Groups the string keys for app settings, with nested classes for notifications and UI. Inside
 * SettingsKeys the bare name Notifications resolves to the nested class, not to
 * Shared.Notifications.
 */
namespace Shared
{
    public static class SettingsKeys
    {
        public const string ShowWeather = "SETTINGS_SHOW_WEATHER";
        /// <summary>
        /// This value has no SETTINGS_ prefix, unlike the other keys, so use the constant rather
        /// than building the string.
        /// </summary>
        public const string SendCrashReports = "SEND_CRASH_REPORTS";

        public static class Notifications
        {
            public const string Email = "SETTINGS_NOTIFICATION_EMAIL";
            public const string Meetings = "SETTINGS_NOTIFICATION_MEETINGS";
            public const string FollowUps = "SETTINGS_NOTIFICATION_FOLLOWUPS";
        }

        public static class UI
        {
            public const string AlwaysOnTop = "SETTINGS_UI_ALWAYSONTOP";
            public const string SnapToCorners = "SETTINGS_UI_SNAPTOCORNERS";
            public const string Culture = "SETTINGS_UI_CULTURE";
            public const string LaunchOnStartup = "SETTINGS_UI_LAUNCHONSTARTUP";
            public const string StartMinimized = "SETTINGS_UI_STARTMINIMIZED";
            public const string WarnExit = "SETTINGS_UI_WARNEXIT";
        }
    }
}
