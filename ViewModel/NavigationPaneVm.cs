/*
 * Keeps a list of navigation items plus an optional default item, and derives HasItems, HasDefault
 * and ShowOverflow from them. Add, AddRange, Remove, Clear and the Default setter each recompute
 * these flags, so items changed directly through the Items collection leave the flags stale until
 * one of those runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ViewModel
{
    public class NavigationPaneVm : VmBase
    {
        private ObservableCollection<NavigationItemVm> _items;
        public ObservableCollection<NavigationItemVm> Items
        {
            get { return _items; }
            protected set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }
         
        private bool _hasItems;
        public bool HasItems
        {
            get { return _hasItems; }
            set
            {
                if (value == _hasItems) return;
                _hasItems = value;
                OnPropertyChanged("HasItems");
            }
        }

        private NavigationItemVm _default;
        public NavigationItemVm Default
        {
            get { return _default; }
            // Setting Default also refreshes HasDefault and the item flags, because HasItems
            // counts a default as content even when the list is empty.
            set
            {
                if (Equals(value, _default)) return;
                _default = value;
                OnPropertyChanged("Default");
                HasDefault = _default != null;
                UpdateHasItems();
            }
        }

        private bool _hasDefault;
        public bool HasDefault
        {
            get { return _hasDefault; }
            set
            {
                if (value == _hasDefault) return;
                _hasDefault = value;
                OnPropertyChanged("HasDefault");
            }
        }

        private bool _showOverflow;
        public bool ShowOverflow
        {
            get { return _showOverflow; }
            set
            {
                if (value == _showOverflow) return;
                _showOverflow = value;
                OnPropertyChanged("ShowOverflow");
            }
        }
        
        public NavigationPaneVm()
        {
            Items = new ObservableCollection<NavigationItemVm>();
        }

        public void Add(NavigationItemVm item) 
        {
            Items.Add(item);
            UpdateHasItems();
        }

        /// <summary>
        /// The flags are recomputed once, after all items are added, rather than once per item.
        /// </summary>
        public void AddRange(IEnumerable<NavigationItemVm> items)
        {
            foreach (NavigationItemVm item in items)
            {
                Items.Add(item);
            }
            UpdateHasItems();
        }

        public void Remove(NavigationItemVm item)
        {
            Items.Remove(item);
            UpdateHasItems();
        }

        public void Clear()
        {
            Items.Clear();
            UpdateHasItems();
        }

        /// <summary>
        /// HasItems is true when the list has items or a default exists. ShowOverflow is true for
        /// two or more items, or for a single item that is not the default: [A] with Default A
        /// gives false, and [A] with Default B gives true.
        /// </summary>
        private void UpdateHasItems()
        {
            HasItems = Items.Any() || Default != null;
            ShowOverflow = Items.Count > 1 ||
                           (Items.Any() && Items.FirstOrDefault() != Default);
        }
    }
}
