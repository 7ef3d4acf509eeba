namespace Views.UserControls
{
    using Support;
    using Support.Logging;
    using Support.Messaging;
    using Support.States;
    using Support.Storage;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Code-behind class for TitleBarUC user control.
    /// </summary>
    /// <inheritdoc cref="UserControl" />
    /// <seealso cref="UserControl" />
    public partial class TitleBarUC : UserControl
    {
        /// <summary>
        /// The instance of the logging method.
        /// </summary>
        private readonly LogMethodType _log;

        /// <summary>
        /// The current application state.
        /// </summary>
        private readonly CurrentApplicationState _appState;

        /// <summary>
        /// Whether debug mode is enabled.
        /// </summary>
        private bool _debugMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="TitleBarUC"/> class.
        /// </summary>
        public TitleBarUC()
        {
            // The state singleton is fetched before subscribing, because OnApplicationStateChange
            // writes back to it.
            this._appState = CurrentApplicationState.Instance;

            // Watch when the AppState topic is called so we can react to application state changes.
            Messaging.Subscribe("TOPIC_APPLICATION_STATE_CHANGE", this.OnApplicationStateChange);
            this._log = Logging.Instance.Log;
            this.InitializeComponent();

            // This must follow InitializeComponent, since SetUserName writes to the Title element
            // that the XAML creates.
            SetUserName();

            // Events
            LocalizedResources.LanguageManager.Instance.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Language")
                {
                    // The welcome prefix comes from language resources, so the title is rebuilt
                    // whenever the language switches.
                    SetUserName();
                }
            };
        }

        /// <summary>
        /// Gets or sets a value indicating whether debug mode is enabled.
        /// </summary>
        public bool DebugMode
        {
            get { return this._debugMode; }
            set
            {
                // The debug panel and the title take turns in the same place. Hidden keeps the
                // space of the element that is not shown, so the layout does not shift when
                // toggling.
                if (value)
                {
                    this.DebugPanel.Visibility = Visibility.Visible;
                    this.Title.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.DebugPanel.Visibility = Visibility.Hidden;
                    this.Title.Visibility = Visibility.Visible;
                }

                this._debugMode = value;
            }
        }

        /// <summary>
        /// React to application state changes.
        /// </summary>
        /// <param name="payload">
        /// The message payload received.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the payload is not an AppStateChangeMessagePayload.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when the application state does not match one of ApplicationStates.
        /// </exception>
        private void OnApplicationStateChange(IMessageEvent payload)
        {
            if (!(payload is AppStateChangeMessagePayload appStateChange))
            {
                string msg = $"Expecting type AppStateChangeMessagePayload for message " +
                             $"TOPIC_APPLICATION_IS_ACTIVE_STATE_CHANGE. Received {payload.GetType().Name}.";
                this._log(DebugMessageType.Fatal, msg);
                throw new InvalidOperationException(msg);
            }

            this._log(DebugMessageType.Info, $"State = {appStateChange.State}");

            switch (appStateChange.State)
            {
                // Every known state is listed explicitly, so any value not listed falls to the
                // default branch and throws instead of being silently ignored.
                case ApplicationState.Landed:
                case ApplicationState.Default:
                case ApplicationState.SessionUserAgreement:
                case ApplicationState.SessionInactive:
                case ApplicationState.SessionNew:
                case ApplicationState.SessionHistory:
                case ApplicationState.SessionNewMuted:
                case ApplicationState.SessionActive:
                case ApplicationState.SessionReview:
                case ApplicationState.SessionThanks:
                case ApplicationState.UserSubscriptionValid:
                case ApplicationState.UserSubscriptionInvalid:
                    break;
                case ApplicationState.UserSubscriptionDelayed :
                    // User name might have changed
                    SetUserName();
                    // The delayed state is handled once here and replaced with Valid, which is a
                    // no-op if it arrives again.
                    this._appState.CurrentState = ApplicationState.UserSubscriptionValid;
                    break;

                default:
                    string log = $"Invalid state ({this._appState.CurrentState:D})";
                    this._log(DebugMessageType.Fatal, log);
                    throw new ArgumentOutOfRangeException(log);
            }
        }

        #region User event handlers

        /// <summary>
        /// Handle the user's clicking on the settings button.
        /// </summary>
        /// <param name="sender">
        /// Object that sent the event.
        /// </param>
        /// <param name="e">
        /// Event that was received.
        /// </param>
        private void OnSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Tell anyone who cares that the Settings button was clicked.
            Messaging.Publish("TOPIC_SETTINGS_BTN_CLICKED", null);
        }

        #endregion User event handlers

        #region Supporting methods

        /// <summary>
        /// Sets the user name to a prettified version.
        /// </summary>
        private void SetUserName()
        {
            // Prettify the username from the user configuration manager
            string originalName = SyriVexConfigurationManager.Username;

            //If the user changes the language after we receive the firstname, we need to retrieve it from the configuration
            string firstName = SyriVexConfigurationManager.FirstName;

            // The welcome prefix is read on every call so that it follows the current language.
            string userName = Application.Current.Resources["TitleBarWelcome"].ToString();

            // A non-empty first name always wins over the email-based fallback. A first name made
            // only of whitespace still takes this branch.
            if (!string.IsNullOrEmpty(firstName))
            {
                userName += " " + firstName;
            }
            else if (!string.IsNullOrWhiteSpace(originalName))
            {
                // If the username doesn't exist, just use the first part of their email
                int atIndex = originalName.IndexOf('@');
                string name = atIndex >= 0 ? originalName.Substring(0, atIndex) : originalName;
                userName += name;

                this._log(DebugMessageType.Warning, $"User name not available, using email address ({name})");
            }
            else
            {
                // This replaces the welcome text rather than appending to it, so no prefix is
                // kept.
                userName = Application.Current.Resources["TitleBarWelcomeVelririxUser"].ToString();
                this._log(DebugMessageType.Warning, "User name not available, using Velririx.ai user ...");
            }

            // Set the username on the screen
            Title.Text = userName;

            this._log(DebugMessageType.Debug, "SetUserName(): username = " + userName);
        }

        #endregion Supporting methods
    }
}
