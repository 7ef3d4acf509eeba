/*
 * IF(condition, then, else): a bool picks the second or third argument; anything that is neither a
 * bool nor a Result.Null is an error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Conditional
{
    internal class If : VelririxFunction
    {
        public If() : base("IF", 3) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            switch (results[0].Value)
            {
                case Result.Null nullResult:
                    // A blank condition picks the then branch only when its BooleanValue is
                    // exactly true; a false or null BooleanValue picks the else branch.
                    return nullResult.BooleanValue == true ? results[1] : results[2];
                case bool condition:
                    return condition ? results[1] : results[2];
                default:
                    return Result.FromError("Invalid condition for IF function : " + context.GetText());
            }
        }
    }
}
