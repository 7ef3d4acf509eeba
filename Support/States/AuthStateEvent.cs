using Support.Messaging;

namespace Support.States
{
  /// <summary>
  /// Published on <see cref="Messaging.Messaging.TOPIC_AUTH_STATE_CHANGE"/> when the authentication state changes.
  /// </summary>
  public class AuthStateEvent : IMessageEvent
  {
    /// <summary>
    /// CurrentAuthenticationState builds one after each real change, so State differs from the
    /// state before it.
    /// </summary>
    public AuthStateEvent(AuthenticationState state)
    {
      State = state;
    }

    /// <summary>The new authentication state.</summary>
    public AuthenticationState State { get; }
  }
}
