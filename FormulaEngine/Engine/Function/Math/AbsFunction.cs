/*
 * Returns the absolute value of a single decimal argument as a Number result, so -2.5 becomes 2.5.
 * Any other value type, including a null result, yields an error containing the call's source
 * text.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Math
{
    internal class Abs : VelririxFunction
    {
        public Abs() : base("ABS", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var value = results[0].Value;

            switch (value)
            {
                case decimal number:
                    return Result.FromValue(System.Math.Abs(number), FormulaFieldType.Number);
                default:
                    return Result.FromError("Invalid argument for ABS function : " + context.GetText());
            }
        }
    }
}
