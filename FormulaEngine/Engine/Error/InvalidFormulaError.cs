using System.Collections.Generic;

namespace FormulaEngine.Engine.Error
{
    /// <summary>
    /// The formula doesn't parse: the parser's messages.
    /// </summary>
    public class InvalidFormulaError : FormulaError
    {
        /// <summary>
        /// Messages are joined with "; ", and an empty list leaves only the prefix.
        /// </summary>
        public InvalidFormulaError(List<string> errors) : base("Invalid formula : " + string.Join("; ", errors))
        {
        }
    }
}
