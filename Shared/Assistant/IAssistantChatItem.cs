namespace Shared.Assistant
{
    /// <summary>
    /// An item of the assistant's chat: a message or a time separator.
    /// </summary>
    public interface IAssistantChatItem
    {
    }
}
