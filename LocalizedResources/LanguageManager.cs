using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace LocalizedResources
{
    public class LanguageManager : INotifyPropertyChanged
    {
        private class Nested
        {
            /// <summary>
            /// The empty static constructor keeps creation of the instance lazy, tied to the first
            /// access to Instance.
            /// </summary>
            static Nested()
            {
            }
            internal static readonly LanguageManager instance = new LanguageManager();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private LanguageManager()
        {
        }

        /// <summary>
        /// private variable language, don't use this direct to get language value
        /// </summary>
        private string _language = DefaultCulture;

        /// <summary>
        /// language resource key
        /// </summary>
        private static readonly string LanguageResourceKey = "ResourceType";

        /// <summary>
        /// language resource value
        /// </summary>
        private static readonly string LanguageResourceValue = "LanguagePack";

        /// <summary>
        /// default language, English
        /// </summary>
        private static readonly string DefaultCulture = "en-US";
        private const int InvalidIndex = -1;

        /// <summary>
        /// single shared instance of the language manager
        /// </summary>
        public static LanguageManager Instance => Nested.instance;

        /// <summary>
        /// get current culture name
        /// </summary>
        /// <returns></returns>
        public string GetCurrentCultureName()
        {
            return Language;
        }

        /// <summary>
        /// get default culture name
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultCultureName()
        {
            return DefaultCulture;
        }
        /// <summary>
        /// load language or default language
        /// </summary>
        /// <param name="cultureCode"></param>
        public void LoadCultureOrDefault(string cultureCode)
        {
            SetAppLanguageResourceDictionary(GetResourceDictionaryFilePath(cultureCode), cultureCode);
        }
        /// <summary>
        /// switch the culture language
        /// </summary>
        /// <param name="cultureName"></param>
        public void SwitchCulture(string cultureName)
        {
            SetAppLanguageResourceDictionary(GetResourceDictionaryFilePath(cultureName), cultureName);
        }
        /// <summary>
        /// get and convert selected language to application level language resource dictionary
        /// </summary>
        /// <param name="resourceDictionaryUri">language file path uri</param>
        /// <param name="languageCode">language property</param>
        private void SetAppLanguageResourceDictionary(Uri resourceDictionaryUri, string languageCode)
        {
            var index = InvalidIndex;

            var count = Application.Current.Resources.MergedDictionaries.Count;
            for (var i = 0; i < count; ++i)
            {
                var rd = Application.Current.Resources.MergedDictionaries[i];
                // A merged dictionary counts as the language pack only if its ResourceType entry
                // equals "LanguagePack", ignoring case and surrounding spaces. The first match
                // wins.
                if ((!rd.Contains(LanguageResourceKey)) || (!rd[LanguageResourceKey].ToString().Trim().Equals(LanguageResourceValue, StringComparison.OrdinalIgnoreCase)))
                    continue;
                index = i;
                break;
            }

            var resourceDictionary = new ResourceDictionary
            {
                Source = resourceDictionaryUri
            };
            // When no pack is merged yet, it is appended at the end, where later dictionaries take
            // precedence in lookups. Otherwise it is replaced at the same index, so its precedence
            // relative to other merged dictionaries stays the same.
            if (InvalidIndex == index)
            {
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
            else
            {
                Application.Current.Resources.MergedDictionaries[index] = resourceDictionary;
            }

            // This stores the requested code, not the culture actually loaded after a fallback to
            // the default.
            Language = languageCode;
        }

        /// <summary>
        /// get and set set selected language property
        /// </summary>
        private string Language
        {
            get
            {
                return _language;
            }
            set
            {
                // Null is ignored. The comparison trims and ignores case, so setting "en-us "
                // while "en-US" is current raises no event. CommonVM relies on this event only
                // firing on a real change.
                if ((value == null) || (_language.Equals(value.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return;
                _language = value.Trim();
                OnPropertyChanged("Language");
            }
        }
        /// <summary>
        /// founds path of the language file			
        /// </summary>
        /// <param name="cultureName"></param>
        /// <returns></returns>
		private static Uri GetResourceDictionaryFilePath(string cultureName)
        {
            // For example, "fr-FR" gives "Resource.fr-FR.xaml". If that is not found, the name
            // falls back to "Resource.en-US.xaml" without checking that file.
            var resourceFileName = ResourceFileName + Dot + cultureName + DotXaml;
            if (!Util.IsResourceFileExists(resourceFileName))
            {
                cultureName = GetDefaultCultureName();
                resourceFileName = ResourceFileName + Dot + cultureName + DotXaml;
            }
            var aName = Assembly.GetExecutingAssembly().GetName().Name;
            // Builds an absolute pack URI into this assembly's i18N folder. The assembly name is
            // read at run time.
            var path = @"pack://application:,,,/" + aName + ";Component/" + LanguageDirectoryName + "/" + resourceFileName;
            return new Uri(path, UriKind.Absolute);
        }

        /// <summary>
        /// founds the resource file [ResourceFileName.*.xaml]
        /// </summary>
        private static readonly char DotChar = '.';
        private static readonly string ResourceFileName = "Resource";
        private static readonly string Dot = ".";
        private static readonly string DotXaml = ".xaml";
        private static readonly string LanguageDirectoryName = "i18N";

        /// <summary>
        /// get all supported pseudo language list
        /// </summary>
        private static readonly IList<string> PseudoCultures = new List<string>
        {
            "en-HR"
        };
        /// <summary>
        /// Supported language code list
        /// </summary>
        public static IEnumerable<string> GetSupportedLanguagesList()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var resources = Util.GetResourcesName(executingAssembly);
            foreach (var resource in resources)
            {
                
                // Only resources under the i18N folder are considered, matched without regard to
                // case.
                if (!resource.StartsWith(LanguageDirectoryName, StringComparison.OrdinalIgnoreCase))
                    continue;
                // A key such as i18N/Resource.fr-FR.xaml splits into three parts, with the culture
                // code in the middle. Names with any other number of dots are skipped.
                var parts = resource.Split(DotChar);
                // Pseudo cultures are hidden from this list but can still be loaded through
                // SwitchCulture.
                if ((parts.Length != 3) || (PseudoCultures.Any(str => str.Equals(parts[1], StringComparison.OrdinalIgnoreCase))))
                    continue;
                yield return parts[1];
            }
        }
    }
}
