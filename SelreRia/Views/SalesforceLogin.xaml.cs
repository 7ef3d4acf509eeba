/*
 * Hosts the login page in a WebBrowser and turns its redirect into a call to the view model. On
 * load, the control navigates to the context's Url and subscribes to the view model's
 * AuthCallback. A navigation recognised as the auth callback is cancelled, and its code, error and
 * error_description parameters are passed on. Both routes meet in OnAuthCallback, which moves the
 * work to the UI thread, where ProcessCallback either authenticates or shows an error page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using SelreRia.Utilities;
using SelreRia.ViewModels;

namespace SelreRia.Views
{
    /// <summary>
    /// Interaction logic for SalesforceLogin.xaml
    /// </summary>
    public partial class SalesforceLogin : UserControl
    {
        private readonly Logger _logger;

        public SalesforceLogin()
        {
            InitializeComponent();
            _logger = Logger.Create<SalesforceLogin>(this);

            webView.Navigate("about:blank");   // clears "webbrowser" app icon from task bar

            Loaded += (sender, args) =>
            {
                _logger.Info("Loaded(View == SalesforceLogin)");
                // DataContext is read late-bound, so any context object with a Url property works
                // here.
                webView.Navigate(((dynamic)DataContext).Url);
                if (DataContext is SalesforceLoginVm vm)
                {
                    // Removing before adding keeps exactly one subscription if Loaded fires more
                    // than once.
                    vm.AuthCallback -= OnAuthCallback;
                    vm.AuthCallback += OnAuthCallback;
                }
            };

            Unloaded += (sender, args) =>
            {
                _logger.Info("Unloaded()");
            };

        }

        private void OnWebViewLoaded(object sender, RoutedEventArgs e)
        {
            _logger.Info("Loaded(Web View)");
        }

        private void OnWebViewNavigating(object sender, NavigatingCancelEventArgs e)
        {
            HideScriptErrors();
            if (ProtocolUtils.IsAuthCallback(e.Uri.ToString()))
            {
                // Cancelling stops the browser from loading the callback URI; its parameters are
                // handed on instead.
                e.Cancel = true;
                var args = ProtocolUtils.GetQueryParams(e.Uri.ToString());
                var accessCode = args["code"];
                var errorCode = args["error"];
                var errorDescription = args["error_description"];
                OnAuthCallback(accessCode, errorCode, errorDescription);
            }
        }

        private void OnAuthCallback(string accessCode, string errorCode, string errorDescription)
        {
            Dispatcher?.InvokeAsync(() => ProcessCallback(accessCode, errorCode, errorDescription));
        }

        public async void ProcessCallback(string accessCode, string errorCode, string errorDescription)
        {
            // A reported error takes precedence over any code. A callback with neither a code nor
            // an error becomes an exception, so it reaches the same generic error page as a failed
            // Authenticate call.
            if (!string.IsNullOrEmpty(errorCode))
            {
                _logger.Info($"Auth Error Code : {errorCode} - Error Description: {errorDescription}");
                ShowErrorPage(errorCode, errorDescription);
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(accessCode))
                {
                    _logger.Info("Loading(SalesforceLoginVm)");
                    var vm = DataContext as SalesforceLoginVm;
                    if (vm == null) { throw new NullReferenceException("vm"); }
                    await vm.Authenticate(accessCode);
                    return;
                }
                _logger.Info("Auth Error: Unexpected. No access code received. No error code received.");
                throw new Exception("No access code received. No error code received. ");
            }
            catch (Exception e)
            {
                _logger.Error($"Auth Error, Exception = {e.GetType()}, message = {e.Message}", e);
                ShowErrorPage("Unexpected error", $"Unexpected error occurred during login. Details : {e.GetType()}, {e.Message}");
            }
        }

        private void ShowErrorPage(string error, string description)
        {
            // URL-encoding keeps spaces, ampersands and other reserved characters intact as query
            // values.
            string queryString = $"error={System.Web.HttpUtility.UrlEncode(error)}&error_description={System.Web.HttpUtility.UrlEncode(description)}";
            webView.Navigate($"https://auth-portal.example/auth/error?{queryString}");
        }

        /// <summary>
        /// Reads WPF's private COM browser field by reflection and sets its Silent property to
        /// true, which stops script error dialogs. If the field is absent, nothing is done. If the
        /// COM object does not exist yet, the call is retried when the browser control has loaded.
        /// </summary>
        void HideScriptErrors()
        {
            // https://stackoverflow.com/questions/2429116/how-to-suppress-javascript-errors-in-a-wpf-webbrowser-control
            var fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser == null) return;
            var objComWebBrowser = fiComWebBrowser.GetValue(webView);
            if (objComWebBrowser == null)
            {
                this.webView.Loaded += (o, s) => HideScriptErrors(); //In case we are to early
                return;
            }
            objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { true }, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
