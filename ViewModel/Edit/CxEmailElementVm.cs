using System;
using System.Net.Mail;

namespace ViewModel.Edit
{
    /// <summary>
    /// A text field that holds one e-mail address.
    /// </summary>
    public class CxEmailElementVm : CxTextElementVm
    {
        /// <summary>
        /// Creates the element for a field.
        /// </summary>
        public CxEmailElementVm(CxFormElementInfo info) : base(info)
        {
        }

        /// <summary>
        /// Checks the required state and length, then that a value is an e-mail address.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            // Runs only after the base checks pass, so their message stays; blank text is left to
            // the required check, and surrounding spaces are ignored.
            if (IsValid && !string.IsNullOrWhiteSpace(_uiValue) && !IsEmailAddress(_uiValue.Trim()))
            {
                IsValid = false;
                ErrorMessage = "Not a valid email address";
            }
        }

        /// <summary>
        /// Whether the text is one address alone (no display name), with a dotted domain.
        /// </summary>
        internal static bool IsEmailAddress(string text)
        {
            try
            {
                var address = new MailAddress(text);
                var domain = address.Host;
                return address.Address == text && domain.Contains(".") && !domain.StartsWith(".") && !domain.EndsWith(".");
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
