namespace FormulaEngine.Engine.Error
{
    /// <summary>
    /// Why a formula has no value: the error half of a <see cref="Result"/>.
    /// </summary>
    public class FormulaError
    {
        public readonly string Message;

        public FormulaError(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Prints only the message, so an error shows as exactly the text it was built with.
        /// </summary>
        public override string ToString()
        {
            return Message;
        }
    }
}
