/*
 * Rounds a single decimal argument down toward negative infinity and returns it as a Number, so
 * 1.8 becomes 1 and -1.2 becomes -2. Any non-decimal value, including a null result, produces an
 * error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Math
{
    internal class Floor : VelririxFunction
    {
        public Floor() : base("FLOOR", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var value = results[0].Value;

            switch (value)
            {
                case decimal number:
                    return Result.FromValue(System.Math.Floor(number), FormulaFieldType.Number);
                default:
                    return Result.FromError("Invalid argument for FLOOR function : " + context.GetText());
            }
        }
    }
}
