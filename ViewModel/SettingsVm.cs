/*
 * Provides the settings and about screens. SettingsVm reads account details and stored string
 * settings when constructed, putting flags straight into backing fields; afterwards each flag
 * setter writes its change back through ISettingsProvider as "True" or "False". The language list
 * and selection load the same way, but a new language is stored and applied only when
 * CmdApplyLanguage runs. All commands are created in the constructor: logout goes through a
 * confirmation view model, About pushes an AboutVm onto the supplied view model stack, support
 * opens a web address and the debug console defers to ServiceInterface.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using LocalizedResources;
using Shared;

namespace ViewModel
{
    public class AboutVm : ServiceAwareVm
    {
        private System.Windows.Input.ICommand _cmdPrivacyPolicy;

        public ICommand CmdPrivacyPolicy
        {
            get => _cmdPrivacyPolicy;
            set
            {
                if (Equals(value, _cmdPrivacyPolicy))
                {
                    return;
                }

                _cmdPrivacyPolicy = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _cmdTerms;

        public ICommand CmdTerms
        {
            get => _cmdTerms;
            set
            {
                if (Equals(value, _cmdTerms))
                {
                    return;
                }

                _cmdTerms = value;
                OnPropertyChanged();
            }
        }

        private string _version;

        public string Version
        {
            get => _version;
            set
            {
                if (value == _version)
                {
                    return;
                }

                _version = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Uses the AboutCopyright resource as a format string and fills its {0} placeholder with a
        /// fixed range of years; it is recomputed on each read and never notified.
        /// </summary>
        public string CopyRight
        {
            get
            {
                return string.Format(Application.Current.Resources["AboutCopyright"].ToString(), "2021-2022");
            }
        }

        /// <summary>
        /// All values and commands are set here; the version is a literal string, not read from the
        /// assembly.
        /// </summary>
        public AboutVm(IServiceInteractions serviceInteractions) : base(serviceInteractions)
        {
            Version = "1.4.1059";

            CmdPrivacyPolicy = new RelayCommand((e) =>
            {
                LaunchBrowser("https://vendor.example/privacy/");
                return;
            });
            CmdTerms = new RelayCommand((e) =>
            {
                LaunchBrowser("https://vendor.example/tos/");
                return;
            });
        }

        /// <summary>
        /// Passes the address to Process.Start with no error handling here, so a failure propagates
        /// out of the command.
        /// </summary>
        private void LaunchBrowser(string url)
        {
            System.Diagnostics.Process.Start(url);
        }

    }

    /// <summary>
    /// One language choice: a display Name and a culture Code, where an empty Code stands for the
    /// system language in both the constructor's fallback lookup and CmdApplyLanguage.
    /// </summary>
    public class LanguageSettingVm : VmBase
    {
        private string _name;

        /// <summary>
        /// Setters raise PropertyChanged on every assignment, even of an equal value.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        private string _code;

        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Settings page: read-only account details, persisted flags, the language choice and commands
    /// for logout, support, about and the debug console.
    /// </summary>
    public class SettingsVm : ServiceAwareVm
    {
        #region general
        /// <summary>
        /// Filled once in the constructor from user info and the local time zone; these values are
        /// never written to the provider.
        /// </summary>
        private string _email;

        public string Email
        {
            get { return _email; }
            set
            {
                if (value == _email) return;
                _email = value;
                OnPropertyChanged();
            }
        }

        private string _userName;

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (value == _userName) return;
                _userName = value;
                OnPropertyChanged();
            }
        }

        private string _timeZone;

        public string TimeZone
        {
            get { return _timeZone; }
            set
            {
                if (value == _timeZone) return;
                _timeZone = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region app
        /// <summary>
        /// Each flag here and in the notifications region follows one pattern: equality guard,
        /// notify, then persist as "True" or "False" under its own key, so the provider is written
        /// only on a real change.
        /// </summary>
        private bool _alwaysOnTop;

        public bool AlwaysOnTop
        {
            get { return _alwaysOnTop; }
            set
            {
                if (value == _alwaysOnTop) return;
                _alwaysOnTop = value;
                OnPropertyChanged();
                _provider.SetValue("SETTINGS_UI_ALWAYSONTOP", BoolToString(value));
            }
        }

        private bool _snapToCorners;

        public bool SnapToCorners
        {
            get { return _snapToCorners; }
            set
            {
                if (value == _snapToCorners) return;
                _snapToCorners = value;
                OnPropertyChanged();
                _provider.SetValue("SETTINGS_UI_SNAPTOCORNERS", BoolToString(value));
            }
        }

        private bool _warnExit;

        public bool WarnExit
        {
            get { return _warnExit; }
            set
            {
                if (value == _warnExit) return;
                _warnExit = value;
                OnPropertyChanged();
                _provider.SetValue("SETTINGS_UI_WARNEXIT", BoolToString(value));
            }
        }

        private bool _launchAtStart;

        public bool LaunchAtStart
        {
            get { return _launchAtStart; }
            set
            {
                if (value == _launchAtStart) return;
                _launchAtStart = value;
                OnPropertyChanged();
                _provider.SetValue("SETTINGS_UI_LAUNCHONSTARTUP", BoolToString(value));
            }
        }



        private bool _startMinimized;
        /// <summary>
        /// Settings store used by every persisting setter; the constructor assigns it before any
        /// read or write.
        /// </summary>
        private readonly ISettingsProvider _provider;

        public bool StartMinimized
        {
            get { return _startMinimized; }
            set
            {
                if (value == _startMinimized) return;
                _startMinimized = value;
                OnPropertyChanged();
                _provider.SetValue("SETTINGS_UI_STARTMINIMIZED", BoolToString(value));
            }
        }
        #endregion

        #region notifications
        private bool _notifyEmails;

        public bool NotifyEmails
        {
            get { return _notifyEmails; }
            set
            {
                if (value == _notifyEmails) return;
                _notifyEmails = value;
                OnPropertyChanged();
                _provider.SetValue("SETTINGS_NOTIFICATION_EMAIL", BoolToString(value));
            }
        }

        private bool _notifyMeetings;

        public bool NotifyMeetings
        {
            get { return _notifyMeetings; }
            set
            {
                if (value == _notifyMeetings) return;
                _notifyMeetings = value;
                OnPropertyChanged();
                _provider.SetValue("SETTINGS_NOTIFICATION_MEETINGS", BoolToString(value));
            }
        }

        private bool _notifyFollowUps;

        public bool NotifyFollowUps
        {
            get { return _notifyFollowUps; }
            set
            {
                if (value == _notifyFollowUps) return;
                _notifyFollowUps = value;
                OnPropertyChanged();
                _provider.SetValue("SETTINGS_NOTIFICATION_FOLLOWUPS", BoolToString(value));
            }
        }
        #endregion
        /// <summary>
        /// Built once in the constructor; null when the provider returns no list.
        /// </summary>
        LanguageSettingVm[] _supportedLanguages;
        public LanguageSettingVm[] SupportedLanguages
        {
            get => _supportedLanguages;
            set
            {
                if (Equals(value, _supportedLanguages))
                {
                    return;
                }
                _supportedLanguages = value;
                OnPropertyChanged();
            }
        }
        LanguageSettingVm _selectedLanguage;

        /// <summary>
        /// Selecting a language only changes this property; nothing is stored or loaded until
        /// CmdApplyLanguage runs.
        /// </summary>
        public LanguageSettingVm SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (Equals(value, _selectedLanguage))
                {
                    return;
                }

                _selectedLanguage = value;
                OnPropertyChanged();
            }
        }

        private bool _sendCrashReports;

        /// <summary>
        /// Persisted like the other flags, under a key without the SETTINGS_ prefix.
        /// </summary>
        public bool SendCrashReports
        {
            get { return _sendCrashReports; }
            set
            {
                if (value == _sendCrashReports) return;
                _sendCrashReports = value;
                OnPropertyChanged();
                _provider.SetValue("SEND_CRASH_REPORTS", BoolToString(value));
            }
        }

        /// <summary>
        /// Created near the end of the constructor, after CmdLogout; that order works because the
        /// command reads it only when executed.
        /// </summary>
        public DiscardConfirmVm LogoutConfirmVm { get; set; }

        private System.Windows.Input.ICommand _cmdApplyLanguage;
        public ICommand CmdApplyLanguage
        {
            get => _cmdApplyLanguage;
            set
            {
                if (Equals(value, _cmdApplyLanguage))
                {
                    return;
                }

                _cmdApplyLanguage = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _cmdLogout;
        public System.Windows.Input.ICommand CmdLogout
        {
            get => _cmdLogout;
            set
            {
                if (Equals(value, _cmdLogout))
                {
                    return;
                }

                _cmdLogout = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _cmdContactSupport;

        public System.Windows.Input.ICommand CmdContactSupport
        {
            get => _cmdContactSupport;
            set
            {
                if (Equals(value, _cmdContactSupport))
                {
                    return;
                }

                _cmdContactSupport = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _cmdAbout;

        public System.Windows.Input.ICommand CmdAbout
        {
            get => _cmdAbout;
            set
            {
                if (Equals(value, _cmdAbout))
                {
                    return;
                }

                _cmdAbout = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Neither loaded from nor saved to the provider; false unless a caller sets it.
        /// </summary>
        private bool _allowDebugConsole;
        public bool AllowDebugConsole
        {
            get { return _allowDebugConsole; }
            set
            {
                if (value == _allowDebugConsole)
                    return;
                _allowDebugConsole = value;
                OnPropertyChanged();
            }
        }
        private System.Windows.Input.ICommand _cmdDebugConsole;

        public System.Windows.Input.ICommand CmdDebugConsole
        {
            get => _cmdDebugConsole;
            set
            {
                if (Equals(value, _cmdDebugConsole))
                {
                    return;
                }
                _cmdDebugConsole = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Flag values are written to backing fields rather than properties, so loading raises no
        /// notifications and does not write the same values back to the provider.
        /// </summary>
        public SettingsVm(IServiceInteractions serviceInteractions, IViewModelStack viewModelStack) : base(serviceInteractions)
        {
            _provider = serviceInteractions.SettingsProvider;
            Email = serviceInteractions.UserInfoProvider.UserInfo.Email;
            UserName = serviceInteractions.UserInfoProvider.UserInfo.Username;
            // Keeps the text between the first pair of parentheses in DisplayName, e.g.
            // "(UTC+01:00) Central Europe" splits on both characters into "", "UTC+01:00", "
            // Central Europe", so index 1 is the offset.
            TimeZone = $"{TimeZoneInfo.Local.StandardName} ({TimeZoneInfo.Local.DisplayName.Split('(',')')[1]})";

            // Missing or unparsable stored values read as false, as ToBool shows.
            _startMinimized = ToBool(_provider.GetValue("SETTINGS_UI_STARTMINIMIZED"));
            _launchAtStart = ToBool(_provider.GetValue("SETTINGS_UI_LAUNCHONSTARTUP"));
            _snapToCorners = ToBool(_provider.GetValue("SETTINGS_UI_SNAPTOCORNERS"));
            _alwaysOnTop = ToBool(_provider.GetValue("SETTINGS_UI_ALWAYSONTOP"));
            _warnExit = ToBool(_provider.GetValue("SETTINGS_UI_WARNEXIT"));
            _notifyEmails = ToBool(_provider.GetValue("SETTINGS_NOTIFICATION_EMAIL"));
            _notifyMeetings = ToBool(_provider.GetValue("SETTINGS_NOTIFICATION_MEETINGS"));
            _notifyFollowUps = ToBool(_provider.GetValue("SETTINGS_NOTIFICATION_FOLLOWUPS"));
            _sendCrashReports = ToBool(_provider.GetValue("SEND_CRASH_REPORTS"));
            // The ?. leaves SupportedLanguages null when the provider returns no list.
            SupportedLanguages = _provider.SupportedLanguages()?.Select(x => new LanguageSettingVm
            {
                Name = x.Name,
                Code = x.Code
            }).ToArray();
            // A stored code selects the matching entry and no stored code selects the entry with
            // an empty Code; First needs a match, so the list must contain that entry, while a
            // null list leaves SelectedLanguage null.
            var culture = _provider.GetValue("SETTINGS_UI_CULTURE");

            if (!string.IsNullOrEmpty(culture))
            {
                SelectedLanguage = SupportedLanguages?.First(x => x.Code == culture);
            }
            else
            {
                SelectedLanguage = SupportedLanguages?.First(x => string.IsNullOrEmpty(x.Code));
            }

            // Only opens the confirmation; the logout itself happens in LogoutConfirmVm's
            // callback.
            CmdLogout = new RelayCommand(e => 
            { 
                LogoutConfirmVm.ShowConfirmation = true; 
                return; 
            });

            CmdContactSupport = new RelayCommand(e =>
            {
                LaunchBrowser("https://support.vendor.example/hc/en-us");
                return;
            });

            // Pushes a new AboutVm, sharing this page's service interactions, onto the navigation
            // stack.
            CmdAbout = new RelayCommand(e =>
            {
                viewModelStack.Push(new AboutVm(serviceInteractions));
                return;
            });

            // Stores the selected code, then loads a culture: an empty code is stored as empty and
            // loads the current thread's UI culture, so the constructor reselects the system entry
            // next time; any other code loads that culture. SelectedLanguage must be non-null
            // here.
            CmdApplyLanguage = new RelayCommand(e =>
            {
                _provider.SetValue("SETTINGS_UI_CULTURE", SelectedLanguage.Code);

                if (string.IsNullOrEmpty(SelectedLanguage.Code))
                {
                    string userCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                    LanguageManager.Instance.LoadCultureOrDefault(userCulture);
                }
                else
                {
                    LanguageManager.Instance.LoadCultureOrDefault(SelectedLanguage.Code);
                }
                return;
            });

            // The callback gets true when the user confirms and only then logs out; labels come
            // from application resources, and ?. turns a missing key into a null label.
            LogoutConfirmVm = new DiscardConfirmVm((e) => 
            { 
                if (e) 
                {
                    ServiceInterface.Logout(); 
                }
               return; 
            })
            {
                Title = Application.Current.Resources["SvcTxtLogout"]?.ToString(),
                Message = Application.Current.Resources["SvcTxtConfirmLogout"]?.ToString(),
                DangerLabel = Application.Current.Resources["SvcTxtLogout"]?.ToString(),
                CancelLabel = Application.Current.Resources["SvcTxtCancel"]?.ToString()
            }; 

            CmdDebugConsole = new RelayCommand(e =>
            {
                LaunchDebugConsole();
                return;
            });
        }

        private void LaunchBrowser(string url)
        {
            System.Diagnostics.Process.Start(url);
        }

        private void LaunchDebugConsole()
        {
            ServiceInterface.LaunchDebugConsole();
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case with surrounding whitespace; null,
        /// empty or other text yields false, e.g. "yes" reads as false.
        /// </summary>
        private bool ToBool(string value)
        {
            var success = bool.TryParse(value, out var returnValue);
            return success && returnValue;
        }

        /// <summary>
        /// Writes "True" or "False" whatever the current culture, which ToBool parses back to the
        /// same value.
        /// </summary>
        private string BoolToString(bool value)
        {
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
