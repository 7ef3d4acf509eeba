/*
 * Edits a nullable decimal through a text box and checks it against the field's precision and
 * scale. Text is parsed with the current culture into Value. Validate reads the raw text and
 * reports the required failure first, then too many total digits, then too many digits after the
 * point. Load accepts several numeric seed types and converts them to decimal before showing them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace ViewModel.Edit
{
    public class CxDecimalElementVm : CxFormElementVm<string, decimal?>
    {
        public int Scale { get; set; }
        public int Precision { get; set; }

        public int CurrentScale { get; set; }
        public int CurrentPrecision { get; set; }

        /// <summary>
        /// Empty text and unparsable text both yield null, so Value cannot tell a blank field from
        /// a bad entry; Validate tells them apart.
        /// </summary>
        protected override decimal? UiToValue(string uiValue)
        {
            if (string.IsNullOrEmpty(uiValue))
                return null;
            if (!decimal.TryParse(uiValue, out var dec))
                return null;
            return dec;
        }

        protected override string ValueToUi(decimal? value)
        {
            if (!value.HasValue)
                return null;
            return $"{value}";
        }

        public override void Validate()
        {
            // Handle the required status first, empty value is considered as invalid value
            IsValid = !Required || !string.IsNullOrEmpty(_uiValue);

            ErrorMessage = IsValid ? null : Application.Current.Resources["StrFieldRequired"]?.ToString();

            if (string.IsNullOrEmpty(_uiValue))
                return;

            if (decimal.TryParse(_uiValue, out var d))
            {
                // The invariant string always uses '.' as separator, and decimal keeps trailing
                // zeros. For input "-012.50" the string is "-12.50", so after stripping the sign
                // and leading zeros precision is 2+2=4 and scale is 2; for "0.5" the integer part
                // trims to nothing, giving precision 1.
                var parts = d.ToString(CultureInfo.InvariantCulture).Split('.');
                CurrentPrecision = parts[0].TrimStart('-').TrimStart('0').Length + (parts.Length == 2 ? parts[1].Length : 0);
                CurrentScale = 0;
                if (parts.Length == 2)
                {
                    CurrentScale = parts[1].Length;
                }

                // Precision is checked before scale and each failure returns at once, so only the
                // first broken limit is reported.
                if (CurrentPrecision > Precision)
                {
                    IsValid = false;
                    ErrorMessage = $"{Application.Current.Resources["StrDigitLessOrEqual"]} {Precision}";
                    return;
                }

                if (CurrentScale > Scale)
                {
                    IsValid = false;
                    ErrorMessage = $"{Application.Current.Resources["StrDigitAfterDecimalLessOrEqual"]} {Scale}";
                    return;
                }

                IsValid = true;
                ErrorMessage = null;
            }
            else
            {
                // Non-empty text that does not parse is invalid even when the field is optional.
                IsValid = false;
                ErrorMessage = $"{Application.Current.Resources["StrInvalidInput"]}";
            }
        }

        /// <summary>
        /// Each numeric seed sets Value and UiValue directly. A null seed clears both, whereas the
        /// base Load leaves them unchanged on null.
        /// </summary>
        public override void Load(object seed)
        {
            switch (seed)
            {
                case int @int:
                    Value = @int;
                    UiValue = ValueToUi(@int);
                    break;
                // Explicit float or double to decimal conversion throws OverflowException for NaN,
                // infinity or out-of-range values.
                case float @float:
                    Value = (decimal) @float;
                    UiValue = ValueToUi((decimal) @float);
                    break;
                case double dbl:
                    Value = (decimal) dbl;
                    UiValue = ValueToUi((decimal) dbl);
                    break;
                case decimal dec:
                    Value = dec;
                    UiValue = ValueToUi(dec);
                    break;
                case null:
                    Value = null;
                    UiValue = null;
                    break;
                // Other seed types reach the base Load, which throws InvalidOperationException
                // because they are not decimal.
                default:
                    base.Load(seed);
                    break;
            }
        }

        /// <summary>
        /// Limits come from the field metadata; with both at zero, any non-zero digit fails
        /// validation.
        /// </summary>
        public CxDecimalElementVm(CxFormElementInfo info) : base(info)
        {
            Scale = info.Field.Scale;
            Precision = info.Field.Precision;
        }
    }
}
