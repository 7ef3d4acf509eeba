using System.Windows;

namespace LocalizedResources.Properties
{
    /// <summary>
    /// The language pack's texts by name, as the view models name them with nameof: each reads the application
    /// resource of the same key (i18N/Resource.&lt;culture&gt;.xaml).
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Each property name is the resource key, so renaming a property breaks its lookup unless
        /// the XAML key is renamed too.
        /// </summary>
        public static string Act_Note => Text(nameof(Act_Note));

        public static string Act_Log => Text(nameof(Act_Log));

        public static string Act_Event => Text(nameof(Act_Event));

        public static string Act_Task => Text(nameof(Act_Task));

        public static string Act_MasterEventHeading => Text(nameof(Act_MasterEventHeading));

        public static string StrSyncToSfFailed => Text(nameof(StrSyncToSfFailed));

        /// <summary>
        /// Returns null when there is no current application or the key is missing. A non-string
        /// resource yields its ToString text.
        /// </summary>
        private static string Text(string key)
        {
            return Application.Current?.Resources[key]?.ToString();
        }
    }
}
