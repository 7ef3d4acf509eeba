/*
 * Narrows a tab's item list by a search string, either by filtering the current view in memory or
 * by calling a supplied async database search and swapping the view to the returned collection.
 * The choice is fixed at construction, and SearchAsync routes every call to one path. Both paths
 * use IsSearchResult as the view filter, so database results are also matched on the lowered
 * search text. Unlink drops the search delegate.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace ViewModel
{
    /// <summary>
    /// tab vm that can also be used
    /// as a reference picker
    /// </summary>
    public class ReferencePickerTabItemVm<T> : TabItemVm<T> where T : IListViewItem
    {
        /// <summary>
        /// Fixed for the object's lifetime; when true, the constructor requires a non-null search
        /// delegate.
        /// </summary>
        private readonly bool _useDbSearch;
        private Func<string, string, Task<ObservableCollection<T>>> _dbSearch;
        private string _createButtonText;
        private string _searchPlaceholderText;
        private string _referenceType;
        private bool _isCreateNewEnabled;

        public string CreateButtonText
        {
            get => _createButtonText;
            set
            {
                if (value == _createButtonText)
                    return;
                _createButtonText = value;
                OnPropertyChanged(nameof(CreateButtonText));
            }
        }

        public string SearchPlaceholderText
        {
            get => _searchPlaceholderText;
            set
            {
                if (value == _searchPlaceholderText)
                    return;
                _searchPlaceholderText = value;
                OnPropertyChanged(nameof(SearchPlaceholderText));
            }
        }

        public string ReferenceType
        {
            get => _referenceType;
            set
            {
                if (value == _referenceType)
                    return;
                _referenceType = value;
                OnPropertyChanged(nameof(ReferenceType));
            }
        }

        public bool IsCreateNewEnabled
        {
            get => _isCreateNewEnabled;
            set
            {
                if (value == _isCreateNewEnabled)
                    return;
                _isCreateNewEnabled = value;
                OnPropertyChanged(nameof(IsCreateNewEnabled));
            }
        }

        public ReferencePickerTabItemVm(ObservableCollection<T> allItems, SortDescription sortDescription, Predicate<object> typeFilter, Action<object> select,
            bool useDbSearch = false, Func<string,string,Task<ObservableCollection<T>>> dbSearch = null) : base(allItems, sortDescription, typeFilter, select)
        {
            _useDbSearch = useDbSearch;
            _dbSearch = dbSearch;

            // Fields are assigned first, so the throw only fires when a database search is
            // requested without a delegate.
            if (useDbSearch && dbSearch == null)
                throw new ArgumentNullException(nameof(dbSearch));
        }

        public async void SearchAsync(string userInput)
        {
            // Blank input refreshes but does not return, so the search still runs; an empty key
            // then matches every item with a non-blank SearchBasedOn.
            if (string.IsNullOrWhiteSpace(userInput?.ToLowerInvariant()))
            {
                Refresh();
            }

            if (_useDbSearch)
                SearchDbAsync(userInput);
            else
                SearchListView(userInput);
        }

        private async void SearchDbAsync(string searchKey)
        {
            // After Unlink the delegate is null, so this awaits a null result and leaves the view
            // untouched.
            var searchResults = await (_dbSearch?.Invoke(searchKey, ReferenceType) ?? Task.FromResult(null as ObservableCollection<T>));

            // Null or empty results keep the previous Items view rather than showing an empty
            // list.
            if (searchResults != null && searchResults.Any())
                ReplaceCollection(searchResults, item => IsSearchResult(item, searchKey));
        }

        private void SearchListView(string searchKey)
        {
            Filter(item => IsSearchResult(item, searchKey));
        }

        private bool IsSearchResult(object listItem, string searchKey)
        {
            // Throws InvalidCastException if the view holds anything other than T.
            var item = (T) listItem;
            var itemSearchKey = item.SearchBasedOn?.Trim().ToLowerInvariant();
            // Matching is case-insensitive: SearchBasedOn " Alpha " becomes "alpha", key "ALP"
            // becomes "alp", so it matches; a blank SearchBasedOn never matches.
            return !string.IsNullOrWhiteSpace(itemSearchKey) && itemSearchKey.Contains((searchKey ?? string.Empty).ToLowerInvariant());
        }

        protected void ReplaceCollection(ObservableCollection<T> newCollection, Predicate<object> newFilter)
        {
            var newView = new CollectionViewSource {Source = newCollection}.View;

            // A null filter leaves the new view showing every item.
            if (newFilter != null)
                newView.Filter = newFilter;

            Items = newView;
        }

        public override void Unlink()
        {
            base.Unlink();
            _dbSearch = null;
        }
    }
}
