using NLog;

namespace Support.Logging
{
  /// <summary>
  /// The program's log: each message goes to NLog and, as a <see cref="Messaging.DebugMessagePayload"/>, to the
  /// <see cref="Messaging.Messaging.TOPIC_LOG_MESSAGE"/> topic that the debug console shows.
  /// </summary>
  public class Logging
  {
    /// <summary>
    /// Every message goes to the single NLog logger named "Velririix"'s configured rules, under the
    /// name "Velririx".
    /// </summary>
    private static readonly Logger _logger = LogManager.GetLogger("Velririx");

    private Logging()
    {
    }

    /// <summary>The one log of the program.</summary>
    public static Logging Instance { get; } = new Logging();

    /// <summary>
    /// Writes <paramref name="message"/> to NLog at the level of <paramref name="type"/> and publishes it.
    /// </summary>
    public void Log(DebugMessageType type, string message)
    {
      _logger.Log(ToLogLevel(type), message);
      // The message is published even when NLog's rules drop it at this level.
      Messaging.Messaging.Publish(Messaging.Messaging.TOPIC_LOG_MESSAGE, new Messaging.DebugMessagePayload(message, type));
    }

    private static LogLevel ToLogLevel(DebugMessageType type)
    {
      switch (type)
      {
        case DebugMessageType.Trace:
        case DebugMessageType.MethodEntryExit:
          return LogLevel.Trace;
        case DebugMessageType.Debug:
          return LogLevel.Debug;
        case DebugMessageType.Warning:
          return LogLevel.Warn;
        case DebugMessageType.Error:
          return LogLevel.Error;
        case DebugMessageType.Fatal:
          return LogLevel.Fatal;
        // Info, Track, Invalid and Undefined all log at Info.
        default:
          return LogLevel.Info;
      }
    }
  }
}
