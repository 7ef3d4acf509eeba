/*
 * Holds the message and visibility flag for a validation error display and raises a property
 * change on each set. The default action command only hides the error and leaves the message in
 * place.
 */
using System.Windows.Input;

namespace ViewModel
{
    public class ObjectValidationErrorVm: VmBase
    {
        private bool _showError;
        private string _errorMessage;
        private ICommand _cmdAction;

        public bool ShowError
        {
            get => _showError;
            set
            {
                // Unlike ConfirmCmd in the picker, these setters notify even when the value is
                // unchanged.
                _showError = value;
                OnPropertyChanged(nameof(ShowError));
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public ICommand CmdAction
        {
            get => _cmdAction;
            set
            {
                _cmdAction = value;
                OnPropertyChanged(nameof(CmdAction));
            }
        }

        public ObjectValidationErrorVm()
        {
            CmdAction = new RelayCommand(e =>
            {
                ShowError = false;
            });
        }
    }
}
