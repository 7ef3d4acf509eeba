/*
 * Exposes both validation-skip flags, but the setters discard assigned values and nothing sets the
 * fields, so both properties always read false.
 */
using Shared;
using SelreRia.Properties;

namespace SelreRia.Models
{
    public class DevDebugInfo : IDevDebugInfo
    {
        private bool _isSkipFieldValidation;
        private bool _isSkipValidationRule;

        public bool IsSkipValidationRule
        {
            get => _isSkipValidationRule;
            set { }
        }

        public bool IsSkipFieldValidation
        {
            get => _isSkipFieldValidation;
            set { }
        }
    }
}
