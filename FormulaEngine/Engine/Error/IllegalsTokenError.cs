namespace FormulaEngine.Engine.Error
{
    /// <summary>
    /// A literal that its lexer rule accepted but its type can't read, such as a number out of range.
    /// </summary>
    public class IllegalsTokenError : FormulaError
    {
        /// <summary>
        /// The message puts the type before the token, as in "Illegal Boolean token : x".
        /// </summary>
        public IllegalsTokenError(string token, string type) : base("Illegal " + type + " token : " + token)
        {
        }
    }
}
