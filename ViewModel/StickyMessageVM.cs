/*
 * Extends the confirmation view model with a message type that bindings can use.
 */
namespace ViewModel
{
    public class StickyMessageVm : SimpleConfirmVm
    {
        public enum MessageType
        {
            Info,
            Warning,
            Success,
            Error
        }

        /// <summary>
        /// Starts as Info, the enum's zero value, until StickyMessageType is set.
        /// </summary>
        private MessageType _stickyMessageType;

        public MessageType StickyMessageType
        {
            get => _stickyMessageType;
            set
            {
                _stickyMessageType = value;
                OnPropertyChanged(nameof(StickyMessageType));
            }
        }

        public StickyMessageVm()
        { 
        }
    }
}
