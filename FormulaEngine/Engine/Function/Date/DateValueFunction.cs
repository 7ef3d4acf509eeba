/*
 * DATEVALUE(x) turns x into a Date at midnight. A DateTime loses its time of day, a string must
 * match yyyy-MM-dd exactly, a blank stays blank, and any other input is an error.
 */
using System.Collections.Generic;
using System.Globalization;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Date
{
    /// <summary>
    /// DATEVALUE(date, datetime or "YYYY-MM-DD"): the date part.
    /// </summary>
    internal class DateValue : VelririxFunction
    {
        public DateValue() : base("DATEVALUE", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            switch (results[0].Value)
            {
                case Result.Null _:
                    return Result.FromValue(null, FormulaFieldType.Date);
                case System.DateTime dateTime:
                    // The time of day is dropped: 2024-03-05 14:30 becomes 2024-03-05 00:00.
                    return Result.FromValue(dateTime.Date, FormulaFieldType.Date);
                // The string must hold nothing but the date, so "2024-03-05 10:00" fails and falls
                // through to the error.
                case string text when System.DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date):
                    return Result.FromValue(date, FormulaFieldType.Date);
                default:
                    return Result.FromError("Invalid argument for DATEVALUE function : " + context.GetText());
            }
        }
    }
}
