/*
 * Provides two date form elements that convert between the picker's value and the stored value.
 * One keeps only the calendar date and the other keeps an instant in UTC. Both treat an empty
 * picker as invalid only when the field is required.
 */
using System;
using System.Windows;
using ViewModel.Properties;

namespace ViewModel.Edit
{
    public class CxDateElementVm : CxFormElementVm<DateTime?, DateTime?>
    {
        public override void Validate()
        {
            IsValid = !Required || _uiValue.HasValue;
            ErrorMessage = IsValid ? null : Application.Current.Resources["StrFieldRequired"]?.ToString();
        }

        protected override DateTime? UiToValue(DateTime? uiValue)
        {
            if (!uiValue.HasValue) return null;
            // Relabels the picked date as UTC without shifting it and then drops the time. For
            // example, 5 March 23:30 local is stored as 5 March 00:00 UTC and stays on the same
            // day.
            return DateTime.SpecifyKind(uiValue.Value, DateTimeKind.Utc).Date;
        }

        protected override DateTime? ValueToUi(DateTime? value)
        {
            if (!value.HasValue) return null;
            // Stored UTC values are relabelled Local without conversion, so the picker shows the
            // same calendar day that was saved. Values of any other kind pass through unchanged.
            return value.Value.Kind != DateTimeKind.Utc ? value : DateTime.SpecifyKind(value.Value, DateTimeKind.Local);
        }

        public CxDateElementVm(CxFormElementInfo info) : base(info)
        {
        }
    }

    public class CxDateTimeElementVm : CxFormElementVm<DateTime?, DateTime?>
    {
        public override void Validate()
        {
            IsValid = !Required || _uiValue.HasValue;
            ErrorMessage = IsValid ? null : Application.Current.Resources["StrFieldRequired"]?.ToString();
        }

        protected override DateTime? UiToValue(DateTime? uiValue)
        {
            if (!uiValue.HasValue) return null;
            // Local and unspecified values are shifted to UTC, while a value already marked Utc
            // comes back unchanged.
            return uiValue.Value.ToUniversalTime();
        }

        protected override DateTime? ValueToUi(DateTime? value)
        {
            if (!value.HasValue) return null;
            // Only values marked Utc are converted to local time for display; others are shown as
            // stored.
            return value.Value.Kind != DateTimeKind.Utc ? value : value.Value.ToLocalTime();
        }

        public CxDateTimeElementVm(CxFormElementInfo info) : base(info)
        {
        }
    }
}
