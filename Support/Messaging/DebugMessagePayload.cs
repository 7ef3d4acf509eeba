/*
 * Log payload carrying the message text and its severity, published on the log topic.
 */
namespace Support.Messaging
{
  public class DebugMessagePayload : IMessageEvent
  {
    public string Message { get; internal set; }
    public DebugMessageType Type { get; internal set; }

    public DebugMessagePayload(string msg, DebugMessageType type)
    {
      Message = msg;
      Type = type;
    }
  }
}
