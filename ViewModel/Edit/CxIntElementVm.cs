/*
 * Holds a whole-number field that is edited as text and stored as a nullable long. Validation
 * checks the required rule, that the text parses, and that the digit count stays within the limit
 * from the field metadata.
 */
using System.Globalization;
using System.Windows;
using Shared.Metadata;

namespace ViewModel.Edit
{
    public class CxIntElementVm : CxFormElementVm<string, long?>
    {
        protected override long? UiToValue(string uiValue)
        {
            if (!string.IsNullOrEmpty(uiValue))
            {
                // Unparseable text maps to null here, and Validate reports the same text as
                // invalid input.
                if (!long.TryParse(uiValue, out var value)) return null;
                return value;
            }

            return null;
        }

        protected override string ValueToUi(long? value)
        {
            return value?.ToString();
        }

        public override void Validate()
        {
            IsValid = !Required || !string.IsNullOrEmpty(_uiValue);
            ErrorMessage = IsValid ? null : Application.Current.Resources["StrFieldRequired"]?.ToString();
            // An empty entry stops after the required check. For any non-empty entry, the checks
            // below replace both IsValid and ErrorMessage.
            if (string.IsNullOrEmpty(_uiValue)) return;

            if (long.TryParse(_uiValue, out var value))
            {
                // Digits are counted on the invariant-culture form of the parsed number, so "007"
                // counts 1 and -123 counts 4 because the minus sign is included.
                var str = value.ToString(CultureInfo.InvariantCulture);
                CurrentDigits = str.Length;
                // With Digits at 3, "1234" fails and "999" passes. With Digits at 0, every
                // non-empty number fails, since even "0" has length 1.
                if (CurrentDigits > Digits)
                {
                    IsValid = false;
                    ErrorMessage = $"{Application.Current.Resources["StrDigitLessOrEqual"]} {Digits}";
                }
                else
                {
                    IsValid = true;
                    ErrorMessage = null;
                }
            }
            else
            {
                IsValid = false;
                ErrorMessage = $"{Application.Current.Resources["StrInvalidInput"]}";
            }
        }

        public int Digits { get; set; }

        public int CurrentDigits { get; set; }

        public CxIntElementVm(CxFormElementInfo info) : base(info)
        {
            Digits = info.Field.Digits;
        }
    }
}
