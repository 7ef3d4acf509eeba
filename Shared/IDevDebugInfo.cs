namespace Shared
{
    /// <summary>
    /// Interface for dev/debug flags
    /// </summary>
    public interface IDevDebugInfo
    {
        /// <summary>
        /// Whether the validation rules should be checked
        /// </summary>
        bool IsSkipValidationRule { get; set; }

        /// <summary>
        /// Whether the field validation rules should be checked
        /// </summary>
        bool IsSkipFieldValidation { get; set; }
    }
}
