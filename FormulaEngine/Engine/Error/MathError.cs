namespace FormulaEngine.Engine.Error
{
    /// <summary>
    /// An arithmetic operation has no result, such as a division by zero.
    /// </summary>
    public class MathError : FormulaError
    {
        /// <summary>
        /// The message is kept as given, with no prefix added.
        /// </summary>
        public MathError(string message) : base(message)
        {
        }
    }
}
