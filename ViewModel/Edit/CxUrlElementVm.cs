/*
 * Text field that, once the text checks pass, also requires the text to form an absolute or
 * relative URI; this error message is fixed English text.
 */
using System;

namespace ViewModel.Edit
{
    public class CxUrlElementVm : CxTextElementVm
    {
        public override void Validate()
        {
            base.Validate();
            if (IsValid && !string.IsNullOrEmpty(_uiValue) && 
                    !Uri.TryCreate(_uiValue, UriKind.RelativeOrAbsolute, out var dummy))
            {
                IsValid = false;
                ErrorMessage = "Not a valid URL";
            }
        }

        public CxUrlElementVm(CxFormElementInfo info) : base(info)
        {
        }
    }
}
