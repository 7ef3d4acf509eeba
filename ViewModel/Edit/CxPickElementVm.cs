/*
 * Holds a single-choice list field that is bound to a PicklistItem object but stores only that
 * item's Value string. Choices come from AllItems through RefreshItems: a "-- SELECT --" entry
 * comes first except for the record type field, and dependent fields keep only entries valid for
 * the controller value. Whenever Items is replaced, the selected object is looked up again by
 * value in the new list. The selection therefore carries over to the new list, or becomes null
 * when its value is gone.
 */
using Shared.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ViewModel.Properties;

namespace ViewModel.Edit
{
    public class CxPickElementVm : CxFormElementVm<PicklistItem, string>, IControlledField
    {
        private List<PicklistItem> _allItems;
        private List<PicklistItem> _items;
        private bool _isDependent;
        private string _controllerValue;
        private bool _isBlocked;
        private string _controllerLabel;

        public override void Validate()
        {
            // The placeholder has a null Value, so choosing it fails the required check just as
            // choosing nothing does.
            IsValid = !Required || !string.IsNullOrEmpty(_uiValue?.Value);
            ErrorMessage = IsValid ? null : Application.Current.Resources["StrFieldRequired"]?.ToString();
        }

        protected override string UiToValue(PicklistItem uiValue)
        {
            return uiValue?.Value;
        }

        protected override PicklistItem ValueToUi(string value)
        {
            // Matches by value in the current list, with null Items giving null. ValueToUi(null)
            // returns the "-- SELECT --" entry when the list has one, and an unknown value returns
            // null.
            return Items?.FirstOrDefault(x => x.Value == value);
        }

        public override void Load(object seed)
        {
            // A null seed selects the placeholder when there is one. Seeds that aren't strings are
            // ignored and leave the selection as it is.
            if (seed == null)
            {
                UiValue = ValueToUi(null);
                return;
            }

            if (!(seed is string str)) return;

            UiValue = ValueToUi(str);
        }

        protected void RefreshItems()
        {
            var items = new List<PicklistItem>();
            // The record type list gets no placeholder, so ValueToUi(null) gives null for it.
            if (Id != "RecordTypeId")
            {
                items.Add(new PicklistItem{Label = "-- SELECT --",Value = null});
            }

            if (AllItems != null && AllItems.Any())
            {
                var filtered = AllItems.Where(x => x.Active);
                if (IsDependent)
                    filtered = !string.IsNullOrEmpty(ControllerValue)
                        ? filtered.Where(x => x.ValidFor.Contains(ControllerValue))
                        : filtered.Where(x => false);
                // Filtered entries follow the placeholder, keeping it first in the list.
                items.AddRange(filtered.ToArray());
            }

            Items = items;
        }

        public CxPickElementVm(CxFormElementInfo info) : base(info)
        {
            // IsDependent is set before AllItems so that the first RefreshItems already applies
            // the dependent filter.
            IsDependent = info.Field.DependentPicklist;
            AllItems = info.Layout.PicklistValues?.Select(p => (PicklistItem)p.DeepCopy()).ToList() ??
                       new List<PicklistItem>();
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
                // Rebuilding Items re-selects the current value in the new list, so a choice that
                // isn't valid for the new controller value becomes null.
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

        public List<PicklistItem> AllItems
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

        public List<PicklistItem> Items
        {
            get => _items;
            set
            {
                if (Equals(value, _items)) return;
                _items = value;
                OnPropertyChanged(nameof(Items));

                // Update value based on new options
                UiValue = ValueToUi(_uiValue?.Value);

                // The field is required only if the layout says so and the list holds a choice
                // with a non-empty value. A list holding only the placeholder, as an emptied
                // dependent list does, leaves the field optional.
                Required = (_items?.Any(x => !string.IsNullOrEmpty(x.Value)) ?? false) && Info.Layout.Required;
                UpdateLabel();
                ErrorMessage = null;
            }
        }
    }
}
