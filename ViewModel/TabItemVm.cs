/*
 * Backs one tab that shows a filtered, optionally sorted and grouped view over a shared observable
 * source. Each constructor wraps the source in a CollectionViewSource, installs the type filter
 * that decides which items belong to this tab, subscribes to the source's changes and wraps the
 * select callback in a command. Filter ANDs an extra predicate with the type filter, and Refresh
 * restores the type filter alone. The no-item text replaces the loading text once the view turns
 * out empty, either after a source change or after an explicit loading-complete call.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ViewModel.Util;

namespace ViewModel
{
	public class TabItemVm<T> : VmBase
	{
		/// <summary>
		/// Base predicate that Filter and Refresh restore; every search filter is combined with it.
		/// </summary>
		private Predicate<object> _typeFilter;
		private string _name;
		private string _noItemText;
		private int _index;
		private ICollectionView _items;
		private ICommand _cmdSelect;
		private CollectionViewSource _viewSrc;
		/// <summary>
		/// Starts as the "SvcTxtLoading" application resource, or null when that resource is
		/// missing.
		/// </summary>
		private string _loadingText = Application.Current.Resources["SvcTxtLoading"]?.ToString();
		private string _headerTitle;
		private double _scrollViewerVerticalOffset;
		private string _searchTextPlaceholder;

		public TabItemVm(ObservableCollection<T> allItems, Predicate<object> typeFilter, Action<object> select)
		{
			_typeFilter = typeFilter;
			_viewSrc = new CollectionViewSource { Source = allItems };
			var view = _viewSrc.View;
			view.Filter = _typeFilter;
			Items = view;

			// Every change to the shared source re-runs the empty check for this tab.
			allItems.CollectionChanged += AllItemsOnCollectionChanged;

			CmdSelect = new RelayCommand(select);
		}

		public TabItemVm(ObservableCollection<T> allItems, SortDescription sort, Predicate<object> typeFilter, Action<object> select)
		{
			_typeFilter = typeFilter;
			_viewSrc = new CollectionViewSource { Source = allItems, SortDescriptions = { sort } };
			var view = _viewSrc.View;
			view.Filter = _typeFilter;
			Items = view;

			allItems.CollectionChanged += AllItemsOnCollectionChanged;

			CmdSelect = new RelayCommand(select);
		}

		public TabItemVm(ObservableCollection<T> allItems, PropertyGroupDescription groupDescription, SortDescription sort, Predicate<object> typeFilter, Action<object> select)
		{
			_typeFilter = typeFilter;
			_viewSrc = new CollectionViewSource { Source = allItems, SortDescriptions = { sort } };
			var view = _viewSrc.View;
			view.Filter = _typeFilter;
			view.GroupDescriptions.Add(groupDescription);
			Items = view;

			allItems.CollectionChanged += AllItemsOnCollectionChanged;

			CmdSelect = new RelayCommand(select);
		}

		/// <summary>
		/// Same setup as the first constructor, but over an ObservableQueue.
		/// </summary>
		public TabItemVm(ObservableQueue<T> allItems, Predicate<object> typeFilter, Action<object> select)
		{
			_typeFilter = typeFilter;
			_viewSrc = new CollectionViewSource { Source = allItems };
			var view = _viewSrc.View;
			view.Filter = _typeFilter;
			Items = view;

			allItems.CollectionChanged += AllItemsOnCollectionChanged;

			CmdSelect = new RelayCommand(select);
		}

		/// <summary>
		/// The default view is cast to ListCollectionView to set CustomSort, so the cast throws
		/// InvalidCastException if the source yields any other view type.
		/// </summary>
		public TabItemVm(ObservableCollection<T> allItems, PropertyGroupDescription groupPrimary, PropertyGroupDescription groupSecondary, IComparer comparer, Predicate<object> typeFilter, Action<object> select)
		{
			_typeFilter = typeFilter;
			_viewSrc = new CollectionViewSource { Source = allItems };
			var view = _viewSrc.View;
			view.Filter = _typeFilter;
			view.GroupDescriptions.Add(groupPrimary);
			view.GroupDescriptions.Add(groupSecondary);
			((ListCollectionView)view).CustomSort = comparer;
			Items = view;

			allItems.CollectionChanged += AllItemsOnCollectionChanged;

			CmdSelect = new RelayCommand(select);
		}

		private void AllItemsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			SetNoItemTextIfEmpty();
		}

		private void SetNoItemTextIfEmpty()
		{
			// Replaces LoadingText only when the filtered view is empty and NoItemText is not
			// blank; nothing restores the loading text when items reappear later.
			if (Items.IsEmpty && !string.IsNullOrWhiteSpace(NoItemText))
			{
				LoadingText = NoItemText;
			}
		}

		public string LoadingText
		{
			get => _loadingText;
			set
			{
				if (value == _loadingText) return;
				_loadingText = value;
				OnPropertyChanged();
			}
		}

		public string NoItemText
		{
			get => _noItemText;
			set
			{
				if (value == _noItemText) return;
				_noItemText = value;
				OnPropertyChanged();
			}
		}
		public string Name
		{
			get => _name;
			set
			{
				if (value == _name) return;
				_name = value;
				OnPropertyChanged();
			}
		}

		public string HeaderTitle
		{
			get => _headerTitle;
			set
			{
				if (value == _headerTitle) return;
				_headerTitle = value;
				OnPropertyChanged();
			}
		}

		public int Index
		{
			get => _index;
			set
			{
				if (value == _index) return;
				_index = value;
				OnPropertyChanged();
			}
		}

		public string SearchTextPlaceholder
		{
			get => _searchTextPlaceholder;
			set
			{
				if (value == _searchTextPlaceholder) return;
				_searchTextPlaceholder = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Runs the empty check when loading ends, for the case where the source raises no change
		/// at all.
		/// </summary>
		public void NotifyItemsLoadingCompleted()
		{
			SetNoItemTextIfEmpty();
		}

		public void Filter(Predicate<object> filter)
		{
			var view = _viewSrc.View;

			// A null filter resets the view to the type filter alone.
			if (filter == null)
			{
				view.Filter = _typeFilter;
			}
			else
			{
				// Copied into a local so the lambda keeps this predicate even if _typeFilter is
				// later changed or nulled.
				var typeFilter = _typeFilter;
				// The type filter runs first, so the search predicate only sees this tab's items;
				// a contact tab searched for "Ann" shows only contacts that match "Ann".
				view.Filter = item => typeFilter(item) && filter(item);
			}

			// Reassigning the same view still raises PropertyChanged, because the setter has no
			// equality check.
			Items = view;
		}

		public ICollectionView Items
		{
			get => _items;
			set
			{
				_items = value;
				OnPropertyChanged();
			}
		}

		public ICommand CmdSelect
		{
			get => _cmdSelect;
			set
			{
				_cmdSelect = value;
				OnPropertyChanged();
			}
		}

		public double ScrollViewerVerticalOffset
		{
			get => _scrollViewerVerticalOffset;
			set
			{
				// Changes under 0.01 are ignored, e.g. 120.004 after 120.0 keeps the old value and
				// raises nothing.
				if (Math.Abs(_scrollViewerVerticalOffset - value) < 0.01) return;
				_scrollViewerVerticalOffset = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Returns whichever filter is currently on the view, either combined or the base type
		/// filter.
		/// </summary>
		public Predicate<object> ActiveFilter => _viewSrc.View.Filter;

		public void Refresh()
		{
			var view = _viewSrc.View;
			// Drops any search filter, with the same effect as Filter(null).
			view.Filter = _typeFilter;
			Items = view;
		}

		public virtual void Unlink()
		{
			// Filter, Refresh and ActiveFilter dereference _viewSrc, so call them only before
			// Unlink.
			_typeFilter = null;
			_viewSrc = null;
			CmdSelect = null;
		}
	}
}
