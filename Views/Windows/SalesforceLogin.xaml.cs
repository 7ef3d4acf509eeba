/*
 * Sign-in window that runs an OAuth authorization-code flow inside an embedded web browser. The
 * constructor builds the login URL from a stem and a dictionary of query parameters, merges in any
 * one-time extra arguments from the application properties, and navigates. Every completed
 * navigation is passed to ProcessNavigationResults. It reacts only to the callback URI: an error
 * shows an error page, and a code is exchanged through the coordinator. A successful exchange
 * moves the application to persona selection and closes the window; a failed one restarts at the
 * login page. Script error dialogs are suppressed before each navigation.
 */
using Support;
using Support.Logging;
using Support.States;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using ApplicationState = Support.ApplicationState;

namespace Views.Windows
{
    /// <summary>
    /// Callers treat LoginLinkUri's Item1 as the login URL stem and Item2 as its query string.
    /// PerformOAuth's result decides whether the login succeeded.
    /// </summary>
    internal class OAuthCoordinator
    {
        internal Tuple<string, string> LoginLinkUri(bool isSandBoxed)
        {
            return null;
        }

        internal bool PerformOAuth(string accessCode)
        {
            return false;
        }
    }

    public partial class SalesforceLogin : Window
    {
        private readonly LogMethodType _log;
        private readonly CurrentAuthenticationState _authState;
        private readonly CurrentApplicationState _appState;
        /// <summary>
        /// Prefix of the login URL; LoginLinkUri appends the query string built from the
        /// dictionary.
        /// </summary>
        private string _loginLinkStem;

        /// <summary>
        /// Replaced entirely by PopulateLoginLinkUriDictionary, then amended by
        /// AddToLoginLinkDictionary.
        /// </summary>
        private Dictionary<string, string> _loginLinkDictionary;
        /// <summary>
        /// Used here only to build the login link; PerformOAuthFlow creates its own instance.
        /// </summary>
        private OAuthCoordinator _oAuthCoordinator;

        public SalesforceLogin(bool isSandbox = false)
        {
            _log = Support.Logging.Logging.Instance.Log;
            _authState = CurrentAuthenticationState.Instance;
            _appState = CurrentApplicationState.Instance;
            _loginLinkDictionary = new Dictionary<string, string>();
            // The browser control exists only after this call, so NavigateToFirstPage must run
            // later.
            InitializeComponent();
            _oAuthCoordinator = new OAuthCoordinator();

            // Base parameters are loaded first so that the extra arguments merged below can
            // override them.
            PopulateLoginLinkUriDictionary(isSandbox);

            var queryArguments = Application.Current.Properties["login.query.arguments"];
            
            if (queryArguments != null && !string.IsNullOrEmpty(queryArguments.ToString()))
            {
                AddToLoginLinkDictionary(queryArguments.ToString());
            }

            // Cleared after use so that a later login window does not apply the same arguments
            // again.
            Application.Current.Properties["login.query.arguments"] = null;

            NavigateToFirstPage();
        }

        /// <summary>
        /// Any URL that doesn't start with the callback prefix (compared ignoring case) is logged
        /// as an error and ignored, which includes ordinary pages shown during sign-in.
        /// </summary>
        public void ProcessNavigationResults(string url)
        {
            if (!url.StartsWith("velririx://auth/callback", StringComparison.OrdinalIgnoreCase))
            {
                _log(DebugMessageType.Error, "Non-OAuth result in uri = [" + url + "]");
                return;
            }

            // Without a '?', all three values stay null and the URL ends up on the "Unexpected
            // error" page. With "…/callback?code=abc", ParseQueryString skips the leading '?' and
            // the code is "abc".
            var queryPosition = url.IndexOf('?');
            string authorizationCode = null;
            string error = null;
            string errorDescription = null;

            if (queryPosition > 0)
            {
                var result = HttpUtility.ParseQueryString(url.Substring(queryPosition));

                authorizationCode = result["code"];
                error = result["error"];
                errorDescription = result["error_description"];
            }

            //
            // If we found an error, show an error page.
            //
            if (!string.IsNullOrEmpty(error))
            {
                // An error takes precedence even when a code is also present.
                ShowErrorPage(error, errorDescription);
            }

            //
            // If we found an authorization token, do the OAuth token-to-acces-token exchange.
            // Unlike the others, the OAuth authenticate step will transition away in the case
            // of errors.
            //
            else if (!string.IsNullOrEmpty(authorizationCode))
            {
                PerformOAuthFlow(authorizationCode);
            }

            //
            // If we didn't find an error or an authorization token, show an error page.
            //
            else
            {
                ShowErrorPage("Unexpected error", "Unexpected response: " + url);
            }
        }

        private Uri LoginLinkUri
        {
            get
            {
                // Built afresh on each read, so dictionary changes show up on the next navigation;
                // a stem that is not absolute makes the Uri constructor throw.
                string loginLink = _loginLinkStem + UriDictionary.CreateQueryString(_loginLinkDictionary);
                _log(DebugMessageType.MethodEntryExit, "LoginLinkUri=[" + loginLink + "]");
                return new Uri(loginLink);
            }
        }

        /// <summary>
        /// Merges key/value pairs into the login parameters, overwriting existing keys and adding
        /// new ones. With base "a=1&amp;b=2" and revision "b=3&amp;c=4", the result is a=1, b=3,
        /// c=4. Empty input is logged and ignored.
        /// </summary>
        private void AddToLoginLinkDictionary(string revisionString)
        {
            _log(DebugMessageType.MethodEntryExit, "enter");

            if (string.IsNullOrEmpty(revisionString))
            {
                _log(DebugMessageType.Error, "Empty revision string supplied");
                return;
            }

            var revisions = UriDictionary.ParseQueryString(revisionString);
            foreach (var key in revisions.Keys)
            {
                if (_loginLinkDictionary.ContainsKey(key))
                {
                    _log(DebugMessageType.MethodEntryExit, "Updating [" + key + ", " +
                                                            _loginLinkDictionary[key] + "] to [" + key + ", " +
                                                            revisions[key] + "]");
                    _loginLinkDictionary[key] = revisions[key];
                }
                else
                {
                    _log(DebugMessageType.MethodEntryExit, "Adding [" + key + ", " + revisions[key] + "]");
                    _loginLinkDictionary.Add(key, revisions[key]);
                }
            }

            _log(DebugMessageType.MethodEntryExit, "exit");
        }

        private void NavigateToFirstPage()
        {
            SalesforceLoginBrowser.Focus();
            // Invoke is synchronous, so an empty delegate queued at Background priority returns
            // only after higher-priority pending work, such as rendering, has run.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // Force the window to paint
            }, System.Windows.Threading.DispatcherPriority.Background);

            // A blank page is loaded first, so the login page is a separate navigation that fires
            // its own events.
            SalesforceLoginBrowser.Navigate("about:blank");
            Application.Current.Dispatcher.Invoke(delegate
            {
                // Force the window to paint
            }, System.Windows.Threading.DispatcherPriority.Background);

            SalesforceLoginBrowser.Navigate(LoginLinkUri);
        }

        /// <summary>
        /// On success the application state changes before Close, so whatever reacts to the new
        /// state sees the login as complete. On failure the user goes back to the login page.
        /// </summary>
        private void PerformOAuthFlow(string accessCode)
        {
            var oAuthCoordinator = new OAuthCoordinator();
            if (oAuthCoordinator.PerformOAuth(accessCode))
            {
                _log(DebugMessageType.Debug, "OAuth succeeded.");
                _appState.CurrentState = ApplicationState.PersonaSelect;
                Close();
            }
            else
            {
                _log(DebugMessageType.Debug, "OAuth failed.");
                NavigateToFirstPage();
            }
        }

        /// <summary>
        /// Sets the Silent property on the COM browser behind WPF's WebBrowser, read through a
        /// private field by reflection, to suppress or allow script error dialogs. If the field
        /// doesn't exist, the method does nothing.
        /// </summary>
        private void HideScriptErrors(System.Windows.Controls.WebBrowser webBrowser, bool hide)
        {
            var fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser).GetField(
                "_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
            {
                return;
            }

            var objComWebBrowser = fiComWebBrowser.GetValue(webBrowser);
            // The COM object does not exist until the control has loaded, so the call is repeated
            // from the Loaded event.
            if (objComWebBrowser == null)
            {
                webBrowser.Loaded += new RoutedEventHandler((o, s) => HideScriptErrors(webBrowser, hide));
                return;
            }

            objComWebBrowser.GetType()
                .InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide }, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Must run before AddToLoginLinkDictionary, because it replaces the whole dictionary and
        /// would discard earlier additions.
        /// </summary>
        private void PopulateLoginLinkUriDictionary(bool isSandBoxed = false)
        {
            _log(DebugMessageType.Debug, "enter");

            var loginLinkUri = _oAuthCoordinator.LoginLinkUri(isSandBoxed);

            _log(DebugMessageType.Debug, "got login link uri");

            _loginLinkStem = loginLinkUri.Item1.ToString();
            _log(DebugMessageType.Debug, "_loginLinkStem = [" + _loginLinkStem + "]");

            _log(DebugMessageType.Debug, "query string = [" + loginLinkUri.Item2 + "]");
            _loginLinkDictionary = UriDictionary.ParseQueryString(loginLinkUri.Item2);

            _log(DebugMessageType.Debug, "exit");
        }

        private void SalesforceLoginCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs before every navigation, including the blank page and error pages, so script errors
        /// are suppressed before any content loads.
        /// </summary>
        private void SalesforceLoginBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                // Force the window to paint
            }, System.Windows.Threading.DispatcherPriority.Background);

            HideScriptErrors(SalesforceLoginBrowser, true);

            Application.Current.Dispatcher.Invoke(delegate
            {
                // Force the window to paint
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // ApplicationIdle is lower than Background, so this waits until the dispatcher has no
            // other pending work before the URL is examined.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // Force the window to paint
            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            var url = e.Uri.ToString();
            ProcessNavigationResults(url);
        }

        /// <summary>
        /// Both parts are URL-encoded, so "Unexpected error" becomes "Unexpected+error". The error
        /// page is not the callback URI, so when its navigation completes ProcessNavigationResults
        /// only logs it and leaves it on screen.
        /// </summary>
        private void ShowErrorPage(string error, string description)
        {
            var queryString = "error=" + HttpUtility.UrlEncode(error) + "&error_description=" +
                              HttpUtility.UrlEncode(description);
            SalesforceLoginBrowser.Navigate(VelririxSettings.AuthHostUrl + "/auth/error?" + queryString);
        }

        private void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            _log(DebugMessageType.Info, "");
            SalesforceLoginBrowser.Focus();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Left button only, since DragMove requires it to be pressed.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void SalesforceLogin_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
