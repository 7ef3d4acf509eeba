/*
 * DATETIMEVALUE(x) turns x into a DateTime value. A DateTime passes through unchanged, a string
 * must match one exact invariant-culture pattern, a blank stays blank, and any other input is an
 * error.
 */
using System.Collections.Generic;
using System.Globalization;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Date
{
    /// <summary>
    /// DATETIMEVALUE(date, datetime or "YYYY-MM-DD hh:mm:ss").
    /// </summary>
    internal class DateTimeValue : VelririxFunction
    {
        public DateTimeValue() : base("DATETIMEVALUE", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            switch (results[0].Value)
            {
                case Result.Null _:
                    return Result.FromValue(null, FormulaFieldType.DateTime);
                // The value passes through as it is: its time and Kind are both kept.
                case System.DateTime dateTime:
                    return Result.FromValue(dateTime, FormulaFieldType.DateTime);
                // HH is 24-hour, so "2024-03-05 14:30:00" parses. "2024-03-05" and
                // "2024-03-05T14:30:00" fail the exact match and fall through to the error.
                case string text when System.DateTime.TryParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime):
                    return Result.FromValue(dateTime, FormulaFieldType.DateTime);
                default:
                    return Result.FromError("Invalid argument for DATETIMEVALUE function : " + context.GetText());
            }
        }
    }
}
