using System.ComponentModel;
using System.Windows;

namespace LocalizedResources
{
    /// <summary>
    ///this class notify the property changes in common use control
    /// </summary>
    internal class CommonVM : INotifyPropertyChanged
    {
        private class Nested
        {
            /// <summary>
            /// The empty static constructor keeps the type from being marked beforefieldinit, so
            /// the instance is created only on first access to Instance.
            /// </summary>
            static Nested()
            {
            }

            internal static readonly CommonVM instance = new CommonVM();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// raising notification for value change
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private CommonVM()
        {
            // Raises IsRightToLeft whenever the language changes, so bindings re-read it. The
            // handler is never removed; it lives as long as the shared instance.
            LanguageManager.Instance.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Language")
                {
                    OnPropertyChanged("IsRightToLeft");
                }
            };
        }
        public static CommonVM Instance => Nested.instance;

        /// <summary>
        /// return isRightToLeft of selected language.
        /// </summary>
        public string IsRightToLeft
        {
            get
            {
                // Returns "0" when the loaded language pack defines no IsRightToLeft entry; the
                // converter reads that as left to right.
                if (!Application.Current.Resources.Contains("IsRightToLeft"))
                    return "0";

                return Application.Current.Resources["IsRightToLeft"].ToString();
            }
        }
    }
}
