/*
 * Returns the remainder of two decimal arguments as a Number using C#'s % operator, whose sign
 * follows the dividend: MOD(-7, 3) gives -1 and MOD(7, -3) gives 1. A zero divisor or a
 * non-decimal operand yields an error result rather than an exception.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Math
{
    internal class Mod : VelririxFunction
    {
        public Mod() : base("MOD", 2) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var left = results[0].Value;
            var right = results[1].Value;

            switch (left)
            {
                case decimal num1 when right is decimal num2 && num2 != 0:
                    return Result.FromValue(num1 % num2, FormulaFieldType.Number);
                default:
                    return Result.FromError("Invalid arguments for MOD function : " + context.GetText());
            }
        }
    }
}
