/*
 * Describes one tab of a list screen: a header, a predicate, an optional grouping and the data
 * source it filters. The public fields must be set before Init, which reads Data, Filter and
 * Grouping once to build a collection view. Init exposes that view as Items and makes CmdSelect
 * pass this filter to the given callback. The property setters raise a change notification only
 * when the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using ICollectionView = System.ComponentModel.ICollectionView;

namespace ViewModel.Lists
{
    public class CxListFilter : VmBase
    {
        private CollectionViewSource _view;
        private ICollectionView _items;
        private string _header;
        private ICommand _cmdSelect;
        private bool _isSelected;
        private string _noItemText;

        /// <summary>
        /// Gets Identity of the Filter.
        /// </summary>
        public string Id;

        /// <summary>
        /// Gets or sets Default Filter group setting. If it's null, filter will be displayed without any group.
        /// </summary>
        public PropertyGroupDescription Grouping;

        /// <summary>
        /// Gets or sets the sorting.
        /// </summary>
        public SortDescription Sort;

        /// <summary>
        /// Filter predicate.
        /// </summary>
        public Predicate<object> Filter;

        /// <summary>
        /// Gets or sets filter data source.
        /// </summary>
        public object Data;

        /// <summary>
        /// Invoked from the IsSelected setter on every change of selection state, on deselection as
        /// well as selection, before the change is announced.
        /// </summary>
        public Action OnActivated;

        /// <summary>
        /// Gets or sets the content of the Header tab.
        /// </summary>
        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                // Assigning the same value returns early, so bound views are not told of a change
                // that did not happen.
                if (value == _header)
                {
                    return;
                }
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value == _isSelected)
                {
                    return;
                }
                _isSelected = value;
                OnActivated?.Invoke();
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public ICollectionView Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (Equals(value, _items))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public ICommand CmdSelect
        {
            get
            {
                return _cmdSelect;
            }
            set
            {
                if (Equals(value, _cmdSelect))
                {
                    return;
                }
                _cmdSelect = value;
                OnPropertyChanged(nameof(CmdSelect));
            }
        }

        public string NoItemText
        {
            get
            {
                return _noItemText;
            }
            set
            {
                if (value == _noItemText)
                {
                    return;
                }
                _noItemText = value;
                OnPropertyChanged(nameof(NoItemText));
            }
        }

        public void Init(Action<CxListFilter> onSelect)
        {
            // The view wraps Data directly, so a Reset raised by the source makes the view re-run
            // Filter and regroup its items.
            _view = new CollectionViewSource { Source = Data };

            var view = _view.View;

            view.Filter = Filter;
            // With no Grouping, the view stays flat, as it does for the Recent tab.
            if (Grouping != null)
            {
                view.GroupDescriptions.Add(Grouping);
            }

            Items = view;

            // The command parameter is ignored; the callback always receives this filter.
            CmdSelect = new RelayCommand(x => onSelect(this));
        }
    }
}
