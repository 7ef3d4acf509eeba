namespace WelraVia.Objects
{
    /// <summary>
    /// Represents the action types for events.
    /// </summary>
    public class EventAction
    {
        /// <summary>
        /// nameof makes each value equal its name, so renaming changes the string.
        /// </summary>
        public const string SendToCRM = nameof(SendToCRM);

        public const string LogException = nameof(LogException);
    }
}
