/*
 * Data-free message event signalling that a user was created.
 */
namespace Support.Messaging
{
  public class UserStateUserCreated : IMessageEvent
  {
    public UserStateUserCreated() { }
  }
}
