using System.Windows;

namespace SelreRia.Utilities
{
    /// <summary>
    /// Texts of the language pack that LanguageManager loads into the application's resources.
    /// </summary>
    public static class LocalizedString
    {
        /// <summary>
        /// The language pack's text for <paramref name="key"/>, or the key itself when the pack has none.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            // Falls back to the key when no Application exists, the key is absent, or its resource
            // is not a string.
            return Application.Current?.Resources[key] as string ?? key;
        }
    }
}
