namespace ViewModel.Validation
{
    /// <summary>
    /// An error that a field editor shows under its input.
    /// </summary>
    public class ValidationMessage
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        /// <param name="errorMessage">The text shown to the user.</param>
        /// <param name="scrollIntoView">Whether the editor scrolls itself into view to show the error.</param>
        public ValidationMessage(string errorMessage, bool scrollIntoView)
        {
            // Both values are fixed at creation, so a different error needs a new
            // ValidationMessage.
            ErrorMessage = errorMessage;
            ShouldScrollToView = scrollIntoView;
        }

        /// <summary>
        /// The text shown to the user.
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Whether the editor scrolls itself into view to show the error.
        /// </summary>
        public bool ShouldScrollToView { get; }
    }
}
