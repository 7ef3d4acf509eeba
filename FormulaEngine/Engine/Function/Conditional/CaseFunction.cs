using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Conditional
{
    /// <summary>
    /// CASE(expression, value1, result1, value2, result2, ..., else_result): the result of the first value that
    /// equals the expression, else the last argument.
    /// </summary>
    internal class Case : VelririxFunction
    {
        /// <summary>
        /// Two arguments are valid: nothing is compared, and the second argument comes back.
        /// </summary>
        public Case() : base("CASE", EvenArgumentCount) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var expression = results[0].Value;
            // Walks value/result pairs and stops before the last argument, the else result.
            // Object.Equals never treats a number as equal to text.
            for (var i = 1; i < results.Count - 1; i += 2)
            {
                if (Equals(expression, results[i].Value))
                {
                    return results[i + 1];
                }
            }

            return results[results.Count - 1];
        }
    }
}
