/*
 * Holds a search box's text and republishes each new value through an Rx subject, so subscribers
 * can apply their own timing or filtering to SearchChange. IsSearching tracks whether the text has
 * non-blank content.
 */
using System.Runtime.CompilerServices;
using Shared;
using Shared.Models.Model;
using ViewModel.Models.Contact;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ViewModel
{
    public class SearchVm : VmBase
    {
        public SearchVm()
        {
            SearchChange = new Subject<string>();
        }

        public Subject<string> SearchChange { get; private set; }

        private string _placeholder;
        public string Placeholder
        {
            get { return _placeholder; }
            set
            {
                if (value == _placeholder) return;
                _placeholder = value;
                OnPropertyChanged();
            }
        }

        private string _searchText;

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Assigning the current text returns early, so the subject never emits a repeat;
                // the order is notify, emit, then update IsSearching, e.g. "  " is emitted but
                // leaves IsSearching false.
                if (value == _searchText) return;
                _searchText = value;
                OnPropertyChanged();
                SearchChange.OnNext(value);
                IsSearching = !string.IsNullOrWhiteSpace(value);
            }
        }

        private bool _isSearching;

        public bool IsSearching
        {
            get { return _isSearching; }
            set
            {
                if (value == _isSearching) return;
                _isSearching = value;
                OnPropertyChanged();
            }
        }
    }
}
