/*
 * Implements ISNUMBER for a text argument. It returns true when the string contains no space and
 * parses as a double under the current culture, so "12.5" is true and "1 2" is false. A null
 * result gives false, and every other value type, including decimals, yields an error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Object
{
    internal class IsNumber : VelririxFunction
    {
        public IsNumber() : base("ISNUMBER", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var value = results[0].Value;

            switch (value)
            {
                case Result.Null n:
                    return Result.FromValue(false);
                case string str:
                    return Result.FromValue(!str.Contains(" ") && double.TryParse(str, out _));
                default:
                    return Result.FromError("Incorrect argument type for function 'IsNumber()' : " + context.GetText());
            }
        }
    }
}
