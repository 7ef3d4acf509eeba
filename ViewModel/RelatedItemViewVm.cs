/*
 * Keeps a shortened preview of a related-item collection for display. Assigning RelatedItems moves
 * the CollectionChanged subscription from the old collection to the new one and recomputes the
 * preview. SetData then derives the visibility flag, the "view all" flag and a list of at most
 * MaxVisibleItemCount items. Unlink detaches the handler when the view is discarded.
 * MasterEventActivitiesViewVm adds a select command that hands the chosen item to a callback given
 * at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using ViewModel;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;

namespace ViewModel
{
    public class RelatedItemViewVm : VmBase
    {
        private bool _isShowViewAll;
        private bool _isVisible;
        private IList<RelatedItem> _minRelatedItems;
        private ICommand _cmdShowAll;
        private ObservableCollection<RelatedItem> _relatedItems;

        public ObservableCollection<RelatedItem> RelatedItems
        {
            get => _relatedItems;
            set
            {
                if (Equals(value, _relatedItems))
                {
                    return;
                }

                // Detach from the outgoing collection so its later edits no longer recompute this
                // view's preview.
                if (_relatedItems != null)
                {
                    _relatedItems.CollectionChanged -= RelatedItemsOnCollectionChanged;
                }

                _relatedItems = value;

                if (_relatedItems != null)
                {
                    _relatedItems.CollectionChanged += RelatedItemsOnCollectionChanged;
                    // SetData runs only for a non-null collection; assigning null leaves the
                    // previous flags and preview list as they were.
                    SetData();
                }

                OnPropertyChanged(nameof(RelatedItems));
            }
        }

        public IList<RelatedItem> MinRelatedItems
        {
            get => _minRelatedItems;
            private set
            {
                _minRelatedItems = value;
                OnPropertyChanged(nameof(MinRelatedItems));
            }
        }

        public string Header { get; }
        public string CapsHeader => Header?.ToUpperInvariant();
        public string ViewAllText { get; }

        public ICommand CmdShowAll
        {
            get => _cmdShowAll;
            set
            {
                if (Equals(value, _cmdShowAll))
                {
                    return;
                }

                _cmdShowAll = value;
                OnPropertyChanged(nameof(CmdShowAll));
            }
        }

        public bool IsShowViewAll
        {
            get => _isShowViewAll;
            private set
            {
                if (_isShowViewAll != value)
                {
                    _isShowViewAll = value;
                    OnPropertyChanged(nameof(IsShowViewAll));
                }
            }
        }

        public int MaxVisibleItemCount { get; }
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public RelatedItemViewVm(string header, int maxVisibleItemCount, ICommand cmdShowAll, string viewAllText)
        {
            MaxVisibleItemCount = maxVisibleItemCount;
            Header = header;
            CmdShowAll = cmdShowAll;
            ViewAllText = viewAllText;
            // Going through the setter subscribes to the empty collection and builds an empty
            // preview, so later additions update the view.
            RelatedItems = new ObservableCollection<RelatedItem>();
        }

        private void RelatedItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetData();
        }

        private void SetData()
        {
            // Example with MaxVisibleItemCount 3: five items give IsShowViewAll true, IsVisible
            // true and a three-item preview; two items give IsShowViewAll false and both items
            // shown; zero items hide the view.
            IsShowViewAll = RelatedItems.Count > MaxVisibleItemCount;
            IsVisible = RelatedItems.Count > 0;
            // ToList builds a new snapshot list on every recompute, so bindings receive a fresh
            // instance instead of a live view of the collection.
            MinRelatedItems = RelatedItems.Take(MaxVisibleItemCount).ToList();
        }

        /// <summary>
        /// Only removes the change handler; RelatedItems and the current preview stay as they are.
        /// </summary>
        public void Unlink()
        {
            if (_relatedItems != null)
            {
                _relatedItems.CollectionChanged -= RelatedItemsOnCollectionChanged;
            }
        }
    }

    public class MasterEventActivitiesViewVm : RelatedItemViewVm
    {
        private Action<object> _showDetail;
        public ICommand CmdSelect { get; }

        public MasterEventActivitiesViewVm(string header, int maxVisibleItemCount, ICommand cmdShowAll, string viewAllText, Action<object> showDetail) : base(header, maxVisibleItemCount, cmdShowAll, viewAllText)
        {
            _showDetail = showDetail;
            CmdSelect = new RelayCommand(Selected);
        }

        /// <summary>
        /// The command parameter is passed to the callback unchanged.
        /// </summary>
        private void Selected(object activity)
        {
            _showDetail.Invoke(activity);
        }
    }
}
