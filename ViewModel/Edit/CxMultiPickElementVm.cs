/*
 * Holds a multi-select list field whose value is the selected item values joined with semicolons.
 * Items are filtered from AllItems by the active and dependent rules, and each item's OnSelect
 * calls ReCompute, which rebuilds UiValue from the ticked items. ValueToUi works the other way,
 * ticking the items whose value appears in the text. Replacing Items rewires the callbacks,
 * reapplies the current text to the new list and works out again whether the field is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Metadata;

namespace ViewModel.Edit
{
    public class CxMultiPickElementVm : CxTextElementVm, IControlledField
    {
        /// <summary>
        /// Used both to split incoming text and to join the selected values, so the two directions
        /// stay consistent.
        /// </summary>
        public const string Delimiter = ";";

        private List<CxMultiPickItem> _allItems;
        private List<CxMultiPickItem> _items;
        private bool _isDependent;
        private string _controllerValue;
        private bool _isBlocked;
        private string _controllerLabel;

        /// <summary>
        /// Always builds a new list, so the Items setter runs every time and attaches OnSelect to
        /// the new items.
        /// </summary>
        protected void RefreshItems()
        {
            var items = new List<CxMultiPickItem>();

            if (AllItems != null && AllItems.Any())
            {
                var filtered = AllItems.Where(x => x.Active);
                if (IsDependent)
                    filtered = !string.IsNullOrEmpty(ControllerValue)
                        ? filtered.Where(x => x.ValidFor.Contains(ControllerValue))
                        : filtered.Where(x => false);

                items.AddRange(filtered.ToArray());
            }

            Items = items;
        }

        protected override string ValueToUi(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // An empty value unticks every current item and shows null.
                foreach (var cxMultiPickItem in Items)
                {
                    cxMultiPickItem.IsSelected = false;
                }
                return null;
            }

            // Empty pieces and duplicates are dropped, so "a;;b;a" selects a and b.
            var selected = value.Split(new[] {Delimiter}, StringSplitOptions.RemoveEmptyEntries).Distinct().ToHashSet();

            foreach (var cxMultiPickItem in Items)
            {
                // Each change of IsSelected fires OnSelect, and so ReCompute, which means UiValue
                // can be rewritten while this loop runs.
                cxMultiPickItem.IsSelected = selected.Contains(cxMultiPickItem.Value);
            }
            
            // Returns the text as passed in, not a string rebuilt from the ticked items.
            return value;    
        }

        public CxMultiPickElementVm(CxFormElementInfo info) : base(info)
        {
            MaxLength = int.MaxValue;
            // IsDependent is set before AllItems so that the first RefreshItems already applies
            // the dependent filter.
            IsDependent = info.Field.DependentPicklist;
            // Each metadata entry is copied property by property into a selectable item, and a
            // missing picklist gives an empty list.
            AllItems = info.Layout.PicklistValues?.Select(p => new CxMultiPickItem
            {
                Value = p.Value,
                Label = p.Label,
                ValidFor = p.ValidFor,
                IsClosed = p.IsClosed,
                Active = p.Active,
                DefaultProbability = p.DefaultProbability,
                ForecastCategory = p.ForecastCategory,
                ForecastCategoryName = p.ForecastCategoryName,
                IsDefault = p.IsDefault,
                IsWon = p.IsWon,
                IsDefaultClosed = p.IsDefaultClosed,
            }).ToList() ??
                       new List<CxMultiPickItem>();
            // A dependent field starts blocked until a controller value arrives.
            IsBlocked = IsDependent;
        }

        public bool IsDependent
        {
            get => _isDependent;
            set
            {
                if (value == _isDependent) return;
                _isDependent = value;
                OnPropertyChanged(nameof(IsDependent));
            }
        }

        public bool IsBlocked
        {
            get => _isBlocked;
            set
            {
                if (value == _isBlocked) return;
                _isBlocked = value;
                OnPropertyChanged(nameof(IsBlocked));
            }
        }

        public string Controller => Info.Field.ControllerName;

        public string ControllerValue
        {
            get => _controllerValue;
            set
            {
                if (value == _controllerValue) return;
                _controllerValue = value;
                OnPropertyChanged(nameof(ControllerValue));
                // The choices are rebuilt before IsBlocked is updated. The rebuild goes through
                // the Items setter, which also drops ticked values that the new list no longer
                // offers.
                RefreshItems();
                if (IsDependent)
                    IsBlocked = string.IsNullOrEmpty(_controllerValue);
            }
        }

        public string ControllerLabel
        {
            get => _controllerLabel;
            set
            {
                if (value == _controllerLabel) return;
                _controllerLabel = value;
                OnPropertyChanged(nameof(ControllerLabel));
            }
        }

        public List<CxMultiPickItem> AllItems
        {
            get => _allItems;
            set
            {
                if (Equals(value, _allItems)) return;
                _allItems = value;
                OnPropertyChanged(nameof(AllItems));
                RefreshItems();
            }
        }

        public List<CxMultiPickItem> Items
        {
            get => _items;
            set
            {
                if (Equals(value, _items)) return;
                _items = value;
                OnPropertyChanged(nameof(Items));

                // Every new list has its callbacks attached here, which is why RefreshItems
                // supplies a fresh list each time.
                foreach (var item in _items)
                {
                    item.OnSelect = x =>
                    {
                        ReCompute();
                    };
                }
                
                // Reapplies the current text so that items still present stay ticked. ReCompute
                // then rewrites UiValue from the new list, dropping values that are no longer
                // offered.
                if (!string.IsNullOrEmpty(_uiValue))
                {
                    ValueToUi(_uiValue);
                    ReCompute();
                }
                
                // The field is required only if the layout says so and at least one choice has a
                // non-empty value. A dependent list emptied by its controller is therefore never
                // required, and any earlier error is cleared.
                Required = (_items?.Any(x => !string.IsNullOrEmpty(x.Value)) ?? false) && Info.Layout.Required;
                UpdateLabel();
                ErrorMessage = null;
            }
        }

        /// <summary>
        /// Joins the selected values in list order, so ticking b and then a on the list a, b, c
        /// gives "a;b". No selection gives an empty string, not null.
        /// </summary>
        public void ReCompute()
        {
            UiValue = string.Join(Delimiter, Items.Where(x => x.IsSelected).Select(x => x.Value));
        }
    }
}
