using System.Globalization;
using System.Windows.Controls;

namespace Views.DataTemplates
{
    /// <summary>
    /// The rule that the field editors name in the <see cref="ValidationError"/> they mark by hand
    /// (Validation.MarkInvalid): the view model has already judged the value, so the rule itself passes everything.
    /// </summary>
    public class PseudoValidator : ValidationRule
    {
        /// <summary>
        /// Always valid: the error shown comes from the view model's ValidationMessage.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The ValidationError constructor needs a rule instance, and this one only fills that
            // slot. Returning valid keeps it from adding or clearing errors of its own.
            return ValidationResult.ValidResult;
        }
    }
}
