/*
 * Negates its single argument and returns a Boolean. A bool is inverted, and a null result is
 * inverted from its BooleanValue when it has one or yields false when it has none. Any other value
 * type produces an error holding the call's source text.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Logical
{
    internal class Not : VelririxFunction
    {
        public Not() : base("NOT", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var result = results[0];
            switch (result.Value)
            {
                case Result.Null nullResult:
                    return nullResult.BooleanValue != null
                        ? Result.FromValue(!nullResult.BooleanValue, FormulaFieldType.Boolean)
                        : Result.FromValue(false, FormulaFieldType.Boolean);
                case bool boolResult:
                    return Result.FromValue(!boolResult, FormulaFieldType.Boolean);
                default:
                    return Result.FromError("Invalid parameter in NOT function " + context.GetText());
            }
        }
    }
}
