/*
 * Wraps picklist metadata entries as plain bindable items and supplies shared placeholder entries
 * for the empty choice. The constructor copies each metadata field and defaults a missing
 * probability to zero. IsValidForValue checks a value against the ValidFor list without regard to
 * case.
 */
using System;
using System.Linq;
using System.Windows;
using Shared.Metadata;

namespace ViewModel.Models.MetaData
{
    public class PickListItem
    {
        private readonly PicklistItem _picklistItem;

        public bool IsActive { get; set; }
        public bool IsDefault { get; set; }
        public string LabelText { get; set; }
        public string[] ValidFor { get; set; }
        public string Value { get; set; }
        public bool IsClosed { get; set; }
        public bool IsDefaultClosed { get; set; }
        public double DefaultProbability { get; set; }
        public string ForecastCategory { get; set; }
        public string ForecastCategoryName { get; set; }
        public bool IsWon { get; set; }

        public PickListItem()
        {
        }

        public PickListItem(PicklistItem metaDataPickListItem)
        {
            _picklistItem = metaDataPickListItem;

            IsActive = metaDataPickListItem.Active;
            IsDefault = metaDataPickListItem.IsDefault;
            LabelText = metaDataPickListItem.Label;
            ValidFor = metaDataPickListItem.ValidFor;
            Value = metaDataPickListItem.Value;

            IsClosed = metaDataPickListItem.IsClosed;
            IsDefaultClosed = metaDataPickListItem.IsDefaultClosed;
            // A null probability becomes 0.0, so DefaultProbability is never null.
            DefaultProbability = metaDataPickListItem.DefaultProbability ?? 0.0d;
            ForecastCategory = metaDataPickListItem.ForecastCategory;
            ForecastCategoryName = metaDataPickListItem.ForecastCategoryName;
            IsWon = metaDataPickListItem.IsWon;
        }

        /// <summary>
        /// Static placeholders with a null Value. Each is a single shared instance, so changing one
        /// changes it everywhere it is used. Their labels come from application resources, with a
        /// fixed fallback when the key is not found, and are read when the type is first
        /// initialized, which requires Application.Current to exist at that point.
        /// </summary>
        public static PickListItem selectItem = new PickListItem
        {
            Value = null,
            IsActive = true,
            IsDefault = true,
            LabelText = Application.Current.Resources["StrPicklistItemSelect"]?.ToString() ?? "--Select--"
        };

        public static PickListItem noneItem = new PickListItem
        {
            Value = null,
            IsActive = true,
            IsDefault = false,
            LabelText = Application.Current.Resources["StrPicklistItemNone"]?.ToString() ?? "--None--"
        };

        public static PickListItem noneItemDefault = new PickListItem
        {
            Value = null,
            IsActive = true,
            IsDefault = true,
            LabelText = Application.Current.Resources["StrPicklistItemNone"]?.ToString() ?? "--None--"
        };

        public bool IsValidForValue(string value)
        {
            // False when ValidFor is null or holds no case-insensitive match; for example,
            // ValidFor {"East"} accepts "east".
            return ValidFor?.Any(x => string.Equals(value, x, StringComparison.InvariantCultureIgnoreCase)) ?? false;
        }
    }
}
