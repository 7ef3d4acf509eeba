/*
 * Version change message event whose type defaults to Update, the only value its enum defines.
 */
namespace Support.Messaging
{
  public enum VersionChangeMessageType
  {
    Update
  }
  public class VersionChangeMessagePayload : IMessageEvent
  {
    public string Message { get; private set; }
    public VersionChangeMessageType Type { get; }

    public VersionChangeMessagePayload(string msg, VersionChangeMessageType type = VersionChangeMessageType.Update)
    {
      Message = msg;
      Type = type;
    }
  }
}
