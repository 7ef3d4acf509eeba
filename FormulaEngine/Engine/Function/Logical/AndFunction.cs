/*
 * Computes a logical AND over a variable number of already-evaluated arguments and returns a
 * Boolean result. Each argument is reduced to a bool. A bool value is used directly, a null result
 * contributes its BooleanValue when it has one and false otherwise, and any other value counts as
 * false.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Logical
{
    internal class And : VelririxFunction
    {
        public And() : base("AND", VariableArgumentCount) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var result = results[0];
            var conditional = false;
            switch (result.Value)
            {
                case Result.Null nullResult:
                    if (nullResult.BooleanValue != null) conditional = nullResult.BooleanValue.Value;
                    break;
                case bool boolResult:
                    conditional = boolResult;
                    break;
            }

            for (var i = 1; i < results.Count; i++)
            {
                var andResult = results[i];
                var value = false;
                switch (andResult.Value)
                {
                    case Result.Null nullResult:
                        if (nullResult.BooleanValue != null) value = nullResult.BooleanValue.Value;
                        break;
                    case bool boolResult:
                        value = boolResult;
                        break;
                }

                // Example: AND(true, a null result without a BooleanValue) gives true & false =
                // false, and a numeric argument also folds in as false.
                conditional &= value;
            }

            return Result.FromValue(conditional, FormulaFieldType.Boolean);
        }
    }
}
