/*
 * Implements BEGINS by converting both values to strings and testing whether the first starts with
 * the second, using the culture-sensitive String.StartsWith overload.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Text
{
    internal class Begins : VelririxFunction
    {
        public Begins() : base("BEGINS", 2) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var left = results[0].Value.ToString();
            var right = results[1].Value.ToString();

            return Result.FromValue(left.StartsWith(right));
        }
    }
}
