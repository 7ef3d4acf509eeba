/*
 * Extends the confirmation view model with an ActionTaken string and three string constants.
 */
namespace ViewModel
{
    public class SnackbarVm : SimpleConfirmVm
    {
        public const string Success = "success";
        public const string Saved = "saved";
        public const string Fail = "fail";

        private string _actionTaken;

        public SnackbarVm()
        {
            // The field is already false, but this assignment still raises a change notification
            // through the setter.
            ShowConfirmation = false;
        }

        public string ActionTaken
        {
            get => _actionTaken;
            set
            {
                // String equality is by value, so assigning an equal string raises no
                // notification.
                if (value == _actionTaken)
                {
                    return;
                }

                _actionTaken = value;
                OnPropertyChanged(nameof(ActionTaken));
            }
        }
    }
}
