/*
 * Bindable error state: setting Title, Message or Show raises a change notification, and callers
 * set Title and Message before Show so the text is in place when the error appears.
 * RetryCancelErrorVm adds the two commands that a retry/cancel prompt binds to.
 */
using System.Windows;
using System.Windows.Input;
namespace SelreRia.ViewModels
{
    public class ErrorVm : VmBase
    {
        private bool _show;
        private string _title;
        private string _message;

        public bool Show
        {
            get => _show;
            set
            {
                // Unlike the command setters below, these notify on every assignment, even when
                // the value is unchanged.
                _show = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged();
            }
        }
    }

    public class RetryCancelErrorVm : ErrorVm
    {
        private ICommand _cmdCancel;
        private ICommand _cmdRetry;


        public ICommand CmdCancel
        {
            get => _cmdCancel;
            set
            {
                if (Equals(value, _cmdCancel)) return;
                _cmdCancel = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdRetry
        {
            get => _cmdRetry;
            set
            {
                if (Equals(value, _cmdRetry)) return;
                _cmdRetry = value;
                OnPropertyChanged();
            }
        }
    }
}
