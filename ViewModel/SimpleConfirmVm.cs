/*
 * Holds a confirmation message and a visibility flag for a dismissible notice. The default
 * CmdAction only hides the notice; assigning a different command replaces that behaviour.
 */
using System.Windows.Input;

namespace ViewModel
{
    public class SimpleConfirmVm : VmBase
    {
        private bool _showConfirmation;
        private string _message;
        private ICommand _cmdAction;

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool ShowConfirmation
        {
            get => _showConfirmation;
            set
            {
                _showConfirmation = value;
                OnPropertyChanged(nameof(ShowConfirmation));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public ICommand CmdAction
        {
            get => _cmdAction;
            set
            {
                if (Equals(value, _cmdAction))
                {
                    return;
                }

                _cmdAction = value;
                OnPropertyChanged(nameof(CmdAction));
            }
        }

        public SimpleConfirmVm()
        {
            // The command parameter is ignored; running the command only sets ShowConfirmation to
            // false.
            CmdAction = new RelayCommand(e =>
           {
               ShowConfirmation = false;
           });
        }
    }
}
