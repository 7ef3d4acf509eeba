/*
 * Message event carrying a title and message for an upgrade-required condition.
 */
namespace Support.Messaging
{
  public class UserStateUpgradeRequired : IMessageEvent
  {
    public string ErrorTitle { get; internal set; }
    public string ErrorMessage { get; internal set; }

    public UserStateUpgradeRequired(string errorTitle, string errorMessage)
    {
      ErrorTitle = errorTitle;
      ErrorMessage = errorMessage;
    }

    /// <summary>
    /// Title and message are joined by a newline; a null part becomes empty text.
    /// </summary>
    public string ToErrorMessage()
    {
      return $"{ErrorTitle}\n{ErrorMessage}";
    }
  }
}
