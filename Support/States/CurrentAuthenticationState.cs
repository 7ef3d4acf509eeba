namespace Support.States
{
  /// <summary>
  /// The user's authentication state; setting a new one publishes an <see cref="AuthStateEvent"/>.
  /// </summary>
  public class CurrentAuthenticationState
  {
    /// <summary>
    /// Unknown until something sets it, so IsAuthenticated is false at start.
    /// </summary>
    private AuthenticationState _currentState = AuthenticationState.Unknown;

    private CurrentAuthenticationState()
    {
    }

    /// <summary>The one authentication state of the program.</summary>
    public static CurrentAuthenticationState Instance { get; } = new CurrentAuthenticationState();

    /// <summary>The state; a change is published on <see cref="Messaging.Messaging.TOPIC_AUTH_STATE_CHANGE"/>.</summary>
    public AuthenticationState CurrentState
    {
      get => _currentState;
      set
      {
        // Setting the same state again publishes nothing, so subscribers are told of each change
        // once.
        if (_currentState == value)
        {
          return;
        }

        // Stored before publishing, so a subscriber that reads CurrentState or IsAuthenticated
        // sees the new value.
        _currentState = value;
        Messaging.Messaging.Publish(Messaging.Messaging.TOPIC_AUTH_STATE_CHANGE, new AuthStateEvent(value));
      }
    }

    /// <summary>Whether the user is signed in.</summary>
    public bool IsAuthenticated => _currentState == AuthenticationState.Authenticated;
  }
}
