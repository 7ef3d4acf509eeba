/*
 * Data-free message event signalling that onboarding has finished.
 */
namespace Support.Messaging
{
  public class UserStateOnboardingStateFinished : IMessageEvent
  {
    public UserStateOnboardingStateFinished() { }
  }
}
