/*
 * One text line of a list row, with left and right parts. Each part raises a change notice only
 * when its value actually differs. List rows set Left and Right in place, so bound views update
 * without the row object being replaced.
 */
namespace ViewModel.Lists.ListItems
{
    public class CxListRowVm: VmBase
    {
        private string _left;
        private string _right;

        public string Left
        {
            get => _left;
            set
            {
                // Assigning the same text again raises nothing.
                if (value == _left) return;
                _left = value;
                OnPropertyChanged();
            }
        }

        public string Right
        {
            get => _right;
            set
            {
                if (value == _right) return;
                _right = value;
                OnPropertyChanged();
            }
        }
    }
}
