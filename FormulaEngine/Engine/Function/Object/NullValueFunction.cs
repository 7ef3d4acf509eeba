/*
 * Implements NULLVALUE: returns the first result unless its value is a null result, in which case
 * the second result is returned unchanged.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Object
{
    internal class NullValue : VelririxFunction
    {
        public NullValue() : base("NULLVALUE", 2) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            return results[0].Value.GetType() != typeof(Result.Null) ? results[0] : results[1];
        }
    }
}
