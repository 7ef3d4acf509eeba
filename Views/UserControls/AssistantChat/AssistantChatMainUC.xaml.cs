namespace Views.UserControls.AssistantChat
{
    /// <summary>
    /// The assistant chat: the messages of its AssistantVm (ChatMessageTemplates shows each), the suggested responses,
    /// and the box where the user asks.
    /// </summary>
    public partial class AssistantChatMainUC
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssistantChatMainUC"/> class.
        /// </summary>
        public AssistantChatMainUC()
        {
            InitializeComponent();
        }
    }
}
