/*
 * Shows a live debug log together with a logout control. Messages come in through the messaging
 * hub on the log topic, or through AddError and AddInfo. Each message is styled by its severity
 * and placed at the top, so the newest line comes first. Messages on the auth-state topic show or
 * hide the logout border and button. Clicking logout clears the stored credentials and sets the
 * shared authentication and application states back to waiting for login.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Support;
using Support.Messaging;
using Support.Storage;
using Support.States;

namespace Views.UserControls
{
    /// <summary>
    /// Interaction logic for DebugConsole.xaml
    /// </summary>
    public partial class DebugConsoleUC
    {
        public CancellationToken SoftwareUpdateCancellationToken = new CancellationTokenSource().Token;

        /// <summary>
        /// Both fields refer to shared singletons, and logout writes to both of them.
        /// </summary>
        private readonly CurrentAuthenticationState _authState = CurrentAuthenticationState.Instance;
        private readonly CurrentApplicationState _appState = CurrentApplicationState.Instance;


        public DebugConsoleUC()
        {
            InitializeComponent();
            Messaging.Subscribe("TOPIC_LOG_MESSAGE", AddMessage);
            Messaging.Subscribe("TOPIC_AUTH_STATE_CHANGED", Authenticated);
        }

        public void AddError(string msg)
        {
            AddMessage(msg, DebugMessageType.Error);
        }

        public void AddInfo(string msg)
        {
            AddMessage(msg, DebugMessageType.Info);
        }


        /// <summary>
        /// This is the handler for the log topic; any payload that is not a DebugMessagePayload
        /// throws, and the message names the type that was received.
        /// </summary>
        private void AddMessage(IMessageEvent payload)
        {
            if (payload is DebugMessagePayload debugMessage)
            {
                AddMessage(debugMessage.Message, debugMessage.Type);
            }
            else
            {
                throw new InvalidOperationException("Expecting type DebugMessagePayload for message TOPIC_DEBUG_MESSAGE.  Received " + payload.GetType().Name);
            }
        }

        private void AddMessage(string msg, DebugMessageType msgType)
        {
            // The info style is the starting value, so any message type without a case below is
            // shown as info.
            Style messageStyle = Application.Current.Resources["Default.DebugConsole.InfoMessage"] as Style;
            switch (msgType)
            {
                case DebugMessageType.Debug:
                    messageStyle = Application.Current.Resources["Default.DebugConsole.DebugMessage"] as Style;
                    break;
                case DebugMessageType.Trace:
                    messageStyle = Application.Current.Resources["Default.DebugConsole.TraceMessage"] as Style;
                    break;
                case DebugMessageType.Info:
                    messageStyle = Application.Current.Resources["Default.DebugConsole.InfoMessage"] as Style;
                    break;
                case DebugMessageType.Track:
                    messageStyle = Application.Current.Resources["Default.DebugConsole.TrackMessage"] as Style;
                    break;
                case DebugMessageType.Warning:
                    messageStyle = Application.Current.Resources["Default.DebugConsole.WarningMessage"] as Style;
                    break;
                case DebugMessageType.Error:
                    messageStyle = Application.Current.Resources["Default.DebugConsole.ErrorMessage"] as Style;
                    break;
            }

            // The timestamp is in UTC and has a two-digit year, month, day and 24-hour time down
            // to milliseconds, followed by a colon and the message.
            TextBlock m = new TextBlock
            {
                Style = messageStyle,
                Text = $"{DateTime.UtcNow:yy/MM/dd HH:mm:ss.fff}: {msg}",
                TextWrapping = TextWrapping.NoWrap
            };

            // Inserting at index 0 keeps the newest message at the top; this code never removes
            // lines, so the panel grows by one child per message.
            DebugConsole.Children.Insert(0, m);
        }

        private void GetMeOnClick(object sender, RoutedEventArgs e)
        {
            // Only writes a line to the console; this code makes no request.
            AddInfo("/Me called from debug console.");
        }

        /// <summary>
        /// Payloads that are not AuthStateEvent are ignored. States other than LoggedOut and
        /// Authenticated leave the logout controls as they were, but the layout is still updated.
        /// </summary>
        private void Authenticated(object payload)
        {
            // Check state and show the logout button accordingly
            if (payload is not AuthStateEvent authState)
            {
                return;
            }

            switch (authState.State)
            {
                case AuthenticationState.LoggedOut:
                    AddError("_authState.CurrentState is AuthenticationState.LoggedOut");
                    // Hidden keeps the border's space in the layout, so the panel does not shift
                    // when it toggles.
                    LogoutBorder.Visibility = Visibility.Hidden;
                    Logout.IsEnabled = false;
                    break;
                case AuthenticationState.Authenticated:
                    AddInfo("_authState.CurrentState is AuthenticationState.Authenticated");
                    LogoutBorder.Visibility = Visibility.Visible;
                    Logout.IsEnabled = true;
                    break;
            }

            UpdateLayout();
        }

        private void LogoutOnClick(object sender, RoutedEventArgs e)
        {
            // Logout does nothing unless the shared authentication state reports that the user is
            // signed in.
            if (!_authState.IsAuthenticated)
            {
                return;
            }
            // The button is disabled before the credentials are cleared, so no second click can
            // start another logout.
            LogoutBorder.Visibility = Visibility.Hidden;
            Logout.IsEnabled = false;
            AddError("Deleting auth -- _authState.CurrentState => AuthenticationState.LoggedOut and _appState.CurrentState => ApplicationState.AwaitingAuthentication");

            // The stored credentials are cleared first, then the authentication state is set to
            // LoggedOut, and after that the application state is set to AwaitingAuthentication.
            SyriVexConfigurationManager.ClearCredentialInformation();
            _authState.CurrentState = AuthenticationState.LoggedOut;
            _appState.CurrentState = ApplicationState.AwaitingAuthentication;
        }
    }
}
