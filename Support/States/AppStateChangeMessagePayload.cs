using Support.Messaging;

namespace Support.States
{
  /// <summary>
  /// Published on <see cref="Messaging.Messaging.TOPIC_APPLICATION_STATE_CHANGE"/> when the application state changes.
  /// </summary>
  public class AppStateChangeMessagePayload : IMessageEvent
  {
    /// <summary>
    /// Carries the state that was set; CurrentApplicationState creates one only when the state
    /// actually changes.
    /// </summary>
    public AppStateChangeMessagePayload(ApplicationState state)
    {
      State = state;
    }

    /// <summary>The new application state.</summary>
    public ApplicationState State { get; }
  }
}
