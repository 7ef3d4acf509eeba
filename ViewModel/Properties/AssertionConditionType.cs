namespace ViewModel.Properties
{
    /// <summary>
    /// Assertion condition types.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Marked parameter should be evaluated to true.
        /// </summary>
        IS_TRUE,

        /// <summary>
        /// Marked parameter should be evaluated to false.
        /// </summary>
        IS_FALSE,

        /// <summary>
        /// Marked parameter should be evaluated to null value.
        /// </summary>
        IS_NULL,

        /// <summary>
        /// Marked parameter should be evaluated to not null value.
        /// </summary>
        IS_NOT_NULL
    }
}
