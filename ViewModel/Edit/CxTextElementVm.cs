/*
 * Plain string field whose text passes to Value unchanged; validation checks the required flag and
 * then the maximum length.
 */
using System.Windows;

namespace ViewModel.Edit
{
    public class CxTextElementVm : CxFormElementVm<string, string>
    {
        private int _maxLength;

        public int MaxLength
        {
            get => _maxLength;
            set
            {
                if (value == _maxLength)
                    return;
                // Zero or a negative value means no limit.
                _maxLength = value <= 0 ? int.MaxValue : value;
                OnPropertyChanged(nameof(MaxLength));
            }
        }

        protected override string UiToValue(string uiValue)
        {
            return uiValue;
        }

        protected override string ValueToUi(string value)
        {
            return value;
        }
        
        public override void Validate()
        {
            // Handle the required status first, empty value is considered as invalid value
            IsValid = !Required || !string.IsNullOrEmpty(_uiValue);

            ErrorMessage = IsValid ? null : Application.Current.Resources["StrFieldRequired"]?.ToString();

            if (string.IsNullOrEmpty(_uiValue))
                return;

            // the check against max length is skipped if the value is empty
            IsValid = _uiValue?.Length <= MaxLength;

            // With MaxLength 5, "abcdef" fails, and the message is the StrCharLessOrEqual resource
            // followed by " 5".
            ErrorMessage = !IsValid ? $"{Application.Current.Resources["StrCharLessOrEqual"]} {MaxLength}" : null;
        }

        public CxTextElementVm(CxFormElementInfo info) : base(info)
        {
            // A metadata length of 0 means unlimited.
            MaxLength = info.Field.Length == 0 ? int.MaxValue : info.Field.Length;
        }
    }
}
