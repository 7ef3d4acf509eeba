/*
 * Computes a logical OR over a variable number of evaluated arguments and returns a Boolean. Bools
 * are used as they are, a null result contributes its BooleanValue when it has one, and values of
 * other types are passed over without effect.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Logical
{
    internal class Or : VelririxFunction
    {
        public Or() : base("OR", VariableArgumentCount) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var result = results[0];
            var conditional = false;
            switch (result.Value)
            {
                case Result.Null n:
                    if (n.BooleanValue != null) conditional = n.BooleanValue.Value;
                    break;
                case bool boolResult:
                    conditional = boolResult;
                    break;
            }

            for (var i = 1; i < results.Count; i++)
            {
                var orResult = results[i];
                switch (orResult.Value)
                {
                    case Result.Null n:
                        // Unlike AND, a null result without a BooleanValue is passed over rather
                        // than folded in as false, which leaves the OR unchanged. Example:
                        // OR(false, 1, true) yields true.
                        if (n.BooleanValue != null) conditional |= n.BooleanValue.Value;
                        break;
                    case bool boolResult:
                        conditional |= boolResult;
                        break;
                }
            }

            return Result.FromValue(conditional, FormulaFieldType.Boolean);
        }
    }
}
