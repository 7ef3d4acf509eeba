/*
 * Shared base of DAY, MONTH and YEAR, each taking one argument. Execute handles blank and
 * wrong-type input, and the subclass's Part picks the field from the date.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Date
{
    /// <summary>
    /// DAY, MONTH and YEAR: one number read from a date.
    /// </summary>
    internal abstract class DatePart : VelririxFunction
    {
        protected DatePart(string functionName) : base(functionName, 1) { }

        /// <summary>
        /// The subclass reads its one calendar field from a DateTime that is already known to be
        /// non-blank.
        /// </summary>
        protected abstract int Part(System.DateTime date);

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            switch (results[0].Value)
            {
                // A blank date gives a blank Number, not an error.
                case Result.Null _:
                    return Result.FromValue(null, FormulaFieldType.Number);
                case System.DateTime date:
                    // The int is widened to decimal, the numeric type that DATE reads its
                    // arguments as.
                    return Result.FromValue((decimal)Part(date), FormulaFieldType.Number);
                default:
                    return Result.FromError("Invalid argument for " + FunctionName + " function : " + context.GetText());
            }
        }
    }
}
