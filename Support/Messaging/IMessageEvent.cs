namespace Support.Messaging
{
  /// <summary>
  /// A payload published on a <see cref="Messaging"/> topic.
  /// </summary>
  public interface IMessageEvent
  {
  }
}
