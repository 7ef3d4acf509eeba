using System;

namespace Shared
{
    /// <summary>Events communicated through the AppEventSource.</summary>
    public enum AppEvent
    {
        /// <summary>
        /// Fire start sync
        /// </summary>
        ApplicationSyncing,

        /// <summary>
        /// Fired on application onboarding
        /// </summary>
        ApplicationOnBoarding,

        /// <summary>
        /// Fired on app ready
        /// </summary>
        ApplicationReady,

        /// <summary>
        /// On application closed.
        /// </summary>
        ApplicationClosing,

        /// <summary>
        /// User logout
        /// </summary>
        Logout,

        /// <summary>
        /// Current notifications
        /// </summary>
        Notification,

        /// <summary>
        /// Fired on opening notifications
        /// </summary>
        OpenNotification,

        /// <summary>
        /// Navigation request
        /// </summary>
        Navigate,

        /// <summary>
        /// Update sync
        /// </summary>
        SyncUpdate,

        /// <summary>
        /// Settings changed.
        /// </summary>
        SettingsChanged,

        /// <summary>
        /// Re-authorizing through OAuth.
        /// </summary>
        ReAuthorizing,

        /// <summary>
        /// Returning from an OAuth pass-through call-back
        /// </summary>
        AuthCallback,

        /// <summary>
        /// Used when data is modified.
        /// </summary>
        DataModified,

        /// <summary>
        /// Used when a notification is modified.
        /// </summary>
        NotificationModified,

        /// <summary>
        /// Fires when the user visits sales object
        /// </summary>
        RecordViewed,

        /// <summary>
        /// Favorites event fired when an object is added or removed from the favorites
        /// </summary>
        Favorite,

        /// <summary>
        /// Fires an event stating the formulas must be evaluated for their used objects alone
        /// </summary>
        FormulaEvent,

        /// <summary>
        /// Sales flow event stating that actions must be reloaded
        /// </summary>
        SalesflowEvent,

        /// <summary>
        /// Software install.
        /// </summary>
        SoftwareInstall,

        /// <summary>
        /// Software uninstall.
        /// </summary>
        SoftwareUninstall,

        /// <summary>
        /// Software update.
        /// </summary>
        SoftwareUpdate,

        /// <summary>
        /// Software first run.
        /// </summary>
        SoftwareFirstRun,

        /// <summary>
        /// The user context is known (after login).
        /// </summary>
        ApplicationUserContext,

        /// <summary>
        /// Outlook add-in lifecycle events, which the Outlook link listens for.
        /// </summary>
        Startup,
        /// <summary>
        /// ProfileSaveRequest, SendWindowClosed and Ready are further Outlook lifecycle events, at
        /// 24, 25 and 26.
        /// </summary>
        ProfileSaveRequest,
        SendWindowClosed,
        /// <summary>
        /// Ready (26) is distinct from ContentReady, which is ApplicationReady (2).
        /// </summary>
        Ready,

        // What the program's other parts call the same events
        Login = ApplicationUserContext,
        /// <summary>
        /// Login above is the user-context event (22), not navigation to a login page. Each alias
        /// is its target's value, so handlers cannot tell the names apart.
        /// </summary>
        LoggedOut = Logout,
        OnExit = ApplicationClosing,
        Shutdown = ApplicationClosing,
        OnBoard = ApplicationOnBoarding,
        ContentReady = ApplicationReady,
        SettingsUpdate = SettingsChanged,
        FormulaError = FormulaEvent,
        SalesflowContextChanged = SalesflowEvent,
        DataAvailable = SyncUpdate,
        /// <summary>
        /// A member added after this line would take 9 and collide with SettingsChanged, so new
        /// events belong before the aliases, at 27.
        /// </summary>
        EventSyncStatus = SyncUpdate,
    }

    /// <summary>
    /// This interface is used to inject the core event bus into the Framework.Model.
    /// </summary>
    public interface IAppEvents
    {
        /// <summary>Subscribe to app events.</summary>
        /// <param name="subscriber">Subscriber</param>
        /// <returns>Disposable subscription</returns>
        IDisposable Subscribe(IObserver<AppEventData> subscriber);

        /// <summary>Notify event</summary>
        /// <param name="e">app event</param>
        void NotifyEvent(AppEventData e);
    }
}
