/*
 * Enumerations for application lifecycle and session states, authentication and authorize-dialog
 * states, debug message severities and extended authentication status codes. Every enum here
 * except ExtendedAuthStatus starts with Invalid = 0, so an unset default differs from each real
 * value, and ends with Undefined.
 */
namespace Support
{
  public enum ApplicationState
  {
    Invalid = 0,
    Startup,
    AwaitingAuthentication,
    UserAuthenticated,
    UserKnown,
    StorageConnected,
    OnboardingStarted,
    OnboardingFinished,
    UserInfoKnown,
    Ready,
    Background,
    Idle,
    Dormant,
    Shutdown,
    Landed,
    Default,
    SessionUserAgreement,
    SessionInactive,
    SessionNew,
    SessionHistory,
    SessionNewMuted,
    SessionActive,
    SessionReview,
    SessionThanks,
    UserSubscriptionValid,
    UserSubscriptionInvalid,
    UserSubscriptionDelayed,
    PersonaSelect,
    Undefined,
  }

  public enum AuthenticationState
  {
    Invalid = 0,
    Unknown,
    RefreshRequired,
    LoggedOut,
    Expired,
    Authenticated,
    ReAuthRequired,
    ForcingLogout,
    Error,
    Undefined,
  }

  public enum AuthorizeDialogState
  {
    Invalid = 0,
    Authorize,
    Reauthorize,
    Undefined,
  }

#pragma warning disable CA1707 // Identifiers should not contain underscores
  /// <summary>
  /// Used as the severity on log payloads; Analytics publishes Error for errors and Info for
  /// screens, tracks and identity changes.
  /// </summary>
  public enum DebugMessageType
  {
    Invalid = 0,
    Debug,
    Trace,
    Info,
    Track,
    Warning,
    Error,
    Fatal,
    MethodEntryExit,

    // Must be last
    Undefined,
  }
#pragma warning restore CA1707 // Identifiers should not contain underscores

  public enum ExtendedAuthStatus
  {
    // Custom HTTP codes that start at 701 for Velririx
    None = 0,
    /// <summary>
    /// None = 0 means no extended status; the custom codes run without gaps from 701 to 710,
    /// outside the standard HTTP status range.
    /// </summary>
    UnauthorizedRequest = 701,
    InvalidServer = 702,
    Forbidden = 703,
    ExpiredToken = 704,
    InvalidRequest400 = 705,
    InvalidRequest404 = 706,
    AccountExists = 707,
    FailedRefresh = 708,
    RefreshVelririxToken = 709,
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Logout")]
    ForceLogout = 710,
  }
}
