/*
 * Exposes a related-item collection with a header and a Count that raises a change whenever the
 * collection changes. Count skips items whose runtime type is exactly RelatedItemFieldView.
 * MasterEventActivitiesListVm adds a select command that forwards the chosen item to a callback.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace ViewModel
{
    public class RelatedListVm : VmBase
    {
        public ObservableCollection<RelatedItem> RelatedItems { get; }
        public string Header { get; }
        /// <summary>
        /// Compares exact runtime types, so an object of a type derived from RelatedItemFieldView
        /// is still counted.
        /// </summary>
        public int Count => RelatedItems.Count(i => i.GetType() != typeof(RelatedItemFieldView));

        public RelatedListVm(ObservableCollection<RelatedItem> relatedItems, string header)
        {
            RelatedItems = relatedItems;
            Header = header;
            // Count is computed on demand, so this handler only raises its change notification for
            // bindings to re-read it.
            RelatedItems.CollectionChanged += (sender, args) =>
                { OnPropertyChanged(nameof(Count)); };
        }
    }

    public class MasterEventActivitiesListVm : RelatedListVm
    {
        private System.Action<object> _showDetail;

        private System.Windows.Input.ICommand _cmdSelect;
        public System.Windows.Input.ICommand CmdSelect
        {
            get => _cmdSelect;
            set
            {
                if (object.Equals(value, _cmdSelect))
                {
                    return;
                }

                _cmdSelect = value;
                OnPropertyChanged(nameof(CmdSelect));
            }
        }

        public MasterEventActivitiesListVm(ObservableCollection<RelatedItem> relatedItems, string header, System.Action<object> showDetail) : base(relatedItems, header)
        {
            _showDetail = showDetail;
            CmdSelect = new RelayCommand(Selected);
        }

        private void Selected(object activity)
        {
            _showDetail.Invoke(activity);
        }
    }
}
