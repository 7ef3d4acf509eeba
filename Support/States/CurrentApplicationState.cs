namespace Support.States
{
  /// <summary>
  /// The application's state; setting a new one publishes an <see cref="AppStateChangeMessagePayload"/>.
  /// </summary>
  public class CurrentApplicationState
  {
    private ApplicationState _currentState = ApplicationState.Startup;

    /// <summary>
    /// Private so that Instance stays the single object whose setter publishes changes.
    /// </summary>
    private CurrentApplicationState()
    {
    }

    /// <summary>The one application state of the program.</summary>
    public static CurrentApplicationState Instance { get; } = new CurrentApplicationState();

    /// <summary>The state; a change is published on <see cref="Messaging.Messaging.TOPIC_APPLICATION_STATE_CHANGE"/>.</summary>
    public ApplicationState CurrentState
    {
      get => _currentState;
      set
      {
        // Setting the same state again publishes nothing, so subscribers see each change once.
        if (_currentState == value)
        {
          return;
        }

        // Stored before publishing, so a subscriber that reads CurrentState sees the new value.
        _currentState = value;
        Messaging.Messaging.Publish(Messaging.Messaging.TOPIC_APPLICATION_STATE_CHANGE, new AppStateChangeMessagePayload(value));
      }
    }
  }
}
