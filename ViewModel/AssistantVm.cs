/*
 * Holds the assistant chat: the message list, the suggested replies, the typing indicator and the
 * input text. Stored messages are loaded from the assistance provider at construction. User
 * questions come in through the two commands and programmatic requests through HandleRequest, and
 * both send to the provider and append its answers. AppendMessageToChat inserts a time separator
 * after gaps of more than 30 minutes and collects the suggested replies from bot messages. New
 * messages are also saved through the provider.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Shared;
using Shared.Assistant;
using Shared.Models;
using ViewModel.Models;

namespace ViewModel
{
    public class AssistantVm : RootListView
    {
        // 30m = 1000ms * 60s * 30m = 1800000 
        private const long GroupingTimeDiff = 1_800_000;
        private ICommand _onUserRequestResendCommand;
        private bool _showBotTyping = false;
        private string _userChatText;
        private readonly IAssistanceProvider _assistanceProvider;
        /// <summary>
        /// Set once in the constructor from the current user's info.
        /// </summary>
        public readonly string UserDataFolderPath;


        private ObservableCollection<IAssistantChatItem> _chatMessages;
        private ObservableCollection<SuggestedResponse> _suggestedResponses;
        private ICommand _onUserRequestAssistanceCommand;
        private string _userChatTextPlaceholder;

        public ObservableCollection<IAssistantChatItem> ChatMessages
        {
            get => _chatMessages;
            set
            {
                if (Equals(value, _chatMessages)) return;
                _chatMessages = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SuggestedResponse> SuggestedResponses
        {
            get => _suggestedResponses;
            set
            {
                if (Equals(value, _suggestedResponses)) return;
                _suggestedResponses = value;
                OnPropertyChanged();
            }
        }

        public string UserChatText
        {
            get => _userChatText;
            set 
            { 
                _userChatText = value; 
                OnPropertyChanged(); 
            }
        }

        public bool ShowBotTyping
        {
            get => _showBotTyping; 
            set
            {
                _showBotTyping = value;
                OnPropertyChanged();
            }
        }

        public string UserChatTextPlaceholder
        {
            get => _userChatTextPlaceholder;
            set
            {
                if (value == _userChatTextPlaceholder) return;
                _userChatTextPlaceholder = value;
                OnPropertyChanged();
            }
        }

        public ICommand ResendCommand
        {
            get => _onUserRequestResendCommand;
            set
            {
                if (Equals(value, _onUserRequestResendCommand)) return;
                _onUserRequestResendCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OnUserRequestAssistanceCommand
        {
            get => _onUserRequestAssistanceCommand;
            set
            {
                if (Equals(value, _onUserRequestAssistanceCommand)) return;
                _onUserRequestAssistanceCommand = value;
                OnPropertyChanged();
            }
        }

        public override Shared.Salesflow.SalesflowContext CurrentSalesflowContext => null;

        /// <summary>
        /// ChatMessages is created before LoadMessagesFromStorage because loading appends to it.
        /// Both commands are bound to the same handler, which takes the text to send as its
        /// parameter.
        /// </summary>
        public AssistantVm(IServiceInteractions serviceInteractions, VmStack vmStack, Shared.Salesflow.SalesflowContext previousContext) : base(serviceInteractions, vmStack, previousContext)
        {
            UserDataFolderPath = serviceInteractions.UserInfoProvider.UserInfo.UserDataFolderPath;

            UserChatTextPlaceholder = Application.Current.Resources["AsstChatDefaultText"]?.ToString() ?? "";
            _assistanceProvider = serviceInteractions.AssistanceProvider;

            ChatMessages = new ObservableCollection<IAssistantChatItem>();
            LoadMessagesFromStorage();
            
            SuggestedResponses = new ObservableCollection<SuggestedResponse>();
            ResendCommand = new RelayCommand(OnUserRequestAssistance);
            OnUserRequestAssistanceCommand = new RelayCommand(OnUserRequestAssistance);
        }

        /// <summary>
        /// Appends stored messages in the order returned, without saving them again. Suggested
        /// replies from stored bot messages are collected as well.
        /// </summary>
        private async void LoadMessagesFromStorage()
        {
            var messages = await _assistanceProvider.LoadMessagesAsync();
            foreach (var message in messages)
            {
                AppendMessageToChat(message);
            }
        }

        private async void OnUserRequestAssistance(object parameter)
        {
            // A non-string or blank parameter does nothing, and the input text is left as it is.
            string question = (parameter as string)?.Trim();
            if (string.IsNullOrWhiteSpace(question))
            {
                return;
            }

            MessageModel newMessage = new MessageModel(question);

            // so the chat appears with a user message first,
            ShowBotTyping = true;

            // clear the text typed earlier
            UserChatText = "";

            SuggestedResponses.Clear();

            AppendMessageToChatAndStorage(newMessage);

            // then we wait for an answer
            var response = await _assistanceProvider.GetAssistanceAsync(newMessage);
            // A null response marks the user's own message as Failed. An empty response adds
            // nothing and still clears the typing indicator.
            if (response == null)
            {
                newMessage.MessageStatus = MessageContext.Status.Failed;
            }
            else
            {
                foreach (var message in response)
                {
                    AppendMessageToChatAndStorage(message);
                }
            }

            ShowBotTyping = false;
        }

        /// <summary>
        /// The message shows in the chat at once; saving is awaited afterwards. A failed save is
        /// only written to debug output, and the message stays in the chat.
        /// </summary>
        private async void AppendMessageToChatAndStorage(MessageModel newMessage)
        {
            AppendMessageToChat(newMessage);
            try
            {
                await _assistanceProvider.SaveMessageAsync(newMessage);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        private void AppendMessageToChat(MessageModel newMessage)
        {
            // generate the separators between conversations
            MessageModel prevMessage = ChatMessages.LastOrDefault() as MessageModel;
            if (prevMessage != null && newMessage.Timestamp - prevMessage.Timestamp > GroupingTimeDiff)
            {
                ChatMessages.Add(new ChatTimeSeparator(newMessage.Timestamp));
            }

            ChatMessages.Add(newMessage);

            // Suggestions are added to the ones already shown; they are cleared only when a new
            // request starts. Welcome prompts never contribute suggestions.
            if (newMessage.Origin == MessageContext.Origin.Bot && newMessage.HasSuggestedResponses() && newMessage.MessageSourceType != MessageSource.Type.WelcomePrompt)
            {
                foreach (var response in newMessage.SuggestedResponses)
                {
                    SuggestedResponses.Add(response);
                }
            }
        }

        /// <summary>
        /// UI state is changed through the application dispatcher, and the provider call runs on
        /// the thread pool with the command's intent and arguments. A null result appends a new
        /// failed message, whereas the user path marks the sent message as Failed instead.
        /// </summary>
        public void HandleRequest(AssistantCommand cmd)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;

            // so the chat appears with a user message first,
            dispatcher.InvokeAsync(() =>
            {
                ShowBotTyping = true;
                UserChatText = "";
                SuggestedResponses.Clear();
            });

            Task.Run(async () =>
            {
                var botResponses = await _assistanceProvider.GetAssistanceAsync(cmd.Intent, cmd.Args);

                dispatcher.InvokeAsync(() =>
                {
                    if (botResponses != null)
                    {
                        foreach (var message in botResponses)
                        {
                            AppendMessageToChatAndStorage(message);
                        }
                    }
                    else
                    {
                        AppendMessageToChatAndStorage(new MessageModel() { MessageStatus = MessageContext.Status.Failed });
                    }

                    ShowBotTyping = false;
                });
            });
        }
    }
}
