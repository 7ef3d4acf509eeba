/*
 * Holds the string keys for installer events: install, update, uninstall and first run; this class
 * is separate from SettingsKeys.Notifications.
 */
namespace Shared
{
    public static class Notifications
    {
        public const string Install = "INSTALLER_NOTIFICATIONS_INSTALL";

        public const string Updated = "INSTALLER_NOTIFICATIONS_UPDATED";

        public const string Uninstall = "INSTALLER_NOTIFICATIONS_UNINSTALL";

        public const string FirstRun = "INSTALLER_NOTIFICATIONS_FIRSTRUN";
    }
}
