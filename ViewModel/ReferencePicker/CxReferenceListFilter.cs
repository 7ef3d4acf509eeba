/*
 * A reference-picker list filter that loads candidate items through injected delegates, tracks
 * which ids are selected and marks the matching items as selected. LoadItems pulls the full list
 * and flags items whose ids are in the selected set. Any ids left over are either recorded as
 * dropped, when the filter is filtered, or fetched one by one and appended. Select, DeSelect and
 * LoadNewItem keep the shared id-to-item dictionary and the selected-id set in step, and
 * PerformSearch wraps search results in a fresh filter. SelectedIds must be assigned before any of
 * these run, since each reads the set.
 */
using Shared.Models;
using Shared.Models.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ViewModel.Lists;
using ViewModel.Lists.ListItems;

namespace ViewModel.ReferencePicker {
    public class CxReferenceListFilter : CxListFilter {
        private string _createButtonText;
        private string _searchPlaceholder;
        private string _referenceType;
        private bool _allowCreate = true;
        /// <summary>
        /// The live selection; changes go through Select, DeSelect and LoadNewItem, because the
        /// public getter hands out copies.
        /// </summary>
        private HashSet<string> _selectedIds;

        /// <summary>
        /// Items keyed by Id; Dictionary.Add throws on a duplicate key, so each id can enter only
        /// once across LoadItems and LoadNewItem.
        /// </summary>
        private readonly Dictionary<string, CxListItemVm> _data = new Dictionary<string, CxListItemVm>();
        private readonly Func<Task<CxObservableList<CxListItemVm>>> _loader;
        private readonly Func<AmoReference, Task<CxListItemVm>> _itemLoader;
        private bool _removedInvalidSelections;

        public string CreateButtonText {
            get { return _createButtonText; }
            set {
                if (value == _createButtonText) return;
                _createButtonText = value;
                OnPropertyChanged(nameof(CreateButtonText));
            }
        }

        public string SearchPlaceholder {
            get { return _searchPlaceholder; }
            set {
                if (value == _searchPlaceholder) return;
                _searchPlaceholder = value;
                OnPropertyChanged(nameof(SearchPlaceholder));
            }
        }

        public string ReferenceType {
            get { return _referenceType; }
            set {
                if (value == _referenceType) return;
                _referenceType = value;
                OnPropertyChanged(nameof(ReferenceType));
            }
        }

        public bool AllowCreate {
            get { return _allowCreate; }
            set {
                if (value == _allowCreate) return;
                _allowCreate = value;
                OnPropertyChanged(nameof(AllowCreate));
            }
        }

        public bool RemovedInvalidSelections {
            get { return _removedInvalidSelections; }
            set {
                if (value == _removedInvalidSelections) return;
                _removedInvalidSelections = value;
                OnPropertyChanged(nameof(RemovedInvalidSelections));
            }
        }

        public bool IsFiltered { get; set; }

        public Func<string, Task<CxObservableList<CxListItemVm>>> SearchFunc { get; }

        public HashSet<string> SelectedIds {
            // Returns a copy, so a caller that edits the result leaves the filter's selection
            // untouched; LoadItems relies on this to shrink its working set.
            get { return new HashSet<string>(_selectedIds); }
            set { _selectedIds = value; }
        }

        public int Index { get; set; }


        public CxReferenceListFilter(Func<Task<CxObservableList<CxListItemVm>>> loader, Func<AmoReference, Task<CxListItemVm>> itemLoader, Func<string, Task<CxObservableList<CxListItemVm>>> searchFunc) {
            _loader = loader;
            _itemLoader = itemLoader;
            SearchFunc = searchFunc;
        }

        public void SetSelectCmd(Action<CxListFilter> onSelect) {
            CmdSelect = new RelayCommand(x => onSelect(this));
        }

        public async Task LoadItems() {
            // Working copy: ids found in the loaded list are removed, so whatever remains was
            // selected but not loaded.
            var itemToSelect = SelectedIds;

            var items = await _loader();
            foreach (CxListItemVm item in items) {
                _data.Add(item.Id, item);
                if (itemToSelect.Contains(item.Id)) {
                    item.IsSelected = true;
                    itemToSelect.Remove(item.Id);
                }
            }

            // Example: selected {a, b, c} and the loader returns a and b; c remains. If
            // IsFiltered, c is not fetched and the flag is raised; otherwise c is fetched through
            // _itemLoader and appended.
            if (itemToSelect.Count > 0) {
                if (IsFiltered) {
                    RemovedInvalidSelections = true;
                } else {
                    RemovedInvalidSelections = false;
                    foreach (var item in itemToSelect.ToList()) {
                        var listItemVm = await _itemLoader(new AmoReference {
                            Identifier = item,
                            Type = ReferenceType
                        });

                        // A null result leaves the id unresolved: it is not shown, yet it stays in
                        // _selectedIds.
                        if (listItemVm != null) {
                            listItemVm.IsSelected = true;
                            items.Add(listItemVm);
                            _data.Add(listItemVm.Id, listItemVm);
                            itemToSelect.Remove(item);
                        }
                    }
                }
            }


            // Data is assigned only after the fetched extras have been added, so the list arrives
            // complete.
            Data = items;
        }

        /// <summary>
        /// Each selected id found in _data is moved to index 0, so the last one enumerated ends up
        /// first; HashSet order is not defined, so the order among selected items is not fixed. Ids
        /// without a loaded item are skipped.
        /// </summary>
        protected void PutSelectedItemsOnTop(CxObservableList<CxListItemVm> items) {
            foreach (var selectedId in SelectedIds) {
                CxListItemVm selectedItem;
                if (!_data.TryGetValue(selectedId, out selectedItem)) continue;
                items.Remove(selectedItem);
                items.Insert(0, selectedItem);
            }
        }

        public async Task LoadNewItem(string id) {
            var listItemVm = await _itemLoader(new AmoReference {
                Identifier = id,
                Type = ReferenceType
            });
            if (listItemVm != null) {
                listItemVm.IsSelected = true;
                // Added to the set and to _data before the top insert, so Select and DeSelect can
                // find the new item at once.
                _selectedIds.Add(id);
                _data.Add(listItemVm.Id, listItemVm);
                (Data as CxObservableList<CxListItemVm>)?.Insert(0, listItemVm);
            }
        }

        public void Select(string id) {
            if (_data.ContainsKey(id)) {
                _data[id].IsSelected = true;
            }
            // The id is recorded even when no item is loaded, so a later LoadItems will try to
            // fetch it.
            _selectedIds.Add(id);
        }

        public void DeSelect(string id) {
            if (_data.ContainsKey(id)) {
                _data[id].IsSelected = false;
            }
            _selectedIds.Remove(id);
        }

        public async Task<CxReferenceListFilter> PerformSearch(string term) {
            var searchResults = await SearchFunc(term);
            foreach (CxListItemVm result in searchResults) {
                if (_selectedIds.Contains(result.Id)) {
                    result.IsSelected = true;
                }
            }

            // The returned filter holds only the search results as Data, with null loaders, no
            // search function and an empty select action.
            var loadedSearchResult = new CxReferenceListFilter(null, null, null) {
                Data = searchResults
            };
            loadedSearchResult.Init(x => { });

            return loadedSearchResult;
        }
    }

}
