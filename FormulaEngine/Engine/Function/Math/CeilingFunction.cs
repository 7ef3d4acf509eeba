/*
 * Rounds a single decimal argument up toward positive infinity and returns it as a Number, so 1.2
 * becomes 2 and -1.2 becomes -1. Any non-decimal value, including a null result, produces an
 * error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Math
{
    internal class Ceiling : VelririxFunction
    {
        public Ceiling() : base("CEILING", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var value = results[0].Value;

            switch (value)
            {
                case decimal number:
                    return Result.FromValue(System.Math.Ceiling(number), FormulaFieldType.Number);
                default:
                    return Result.FromError("Invalid argument for CEILING function : " + context.GetText());
            }
        }
    }
}
