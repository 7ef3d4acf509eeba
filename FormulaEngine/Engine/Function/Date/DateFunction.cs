/*
 * DATE(year, month, day) builds a Date from three numbers. A blank argument gives a blank Date, an
 * argument that isn't a number gives an error, and numbers that make no calendar date give an
 * error as well.
 */
using System;
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Date
{
    /// <summary>
    /// DATE(year, month, day).
    /// </summary>
    internal class Date : VelririxFunction
    {
        public Date() : base("DATE", 3) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            // This check runs before the type test, so DATE(null, 1, "x") gives a blank Date
            // rather than an error.
            if (results.Exists(result => result.Value is Result.Null))
            {
                return Result.FromValue(null, FormulaFieldType.Date);
            }

            if (!(results[0].Value is decimal year) || !(results[1].Value is decimal month) || !(results[2].Value is decimal day))
            {
                return Result.FromError("Invalid arguments for DATE function : " + context.GetText());
            }

            try
            {
                // The casts drop any fraction toward zero, so DATE(2024.9, 2, 29.7) becomes
                // 2024-02-29. DATE(2023, 2, 29) or a month of 13 makes the constructor throw, and
                // the catch below turns that into an error.
                return Result.FromValue(new DateTime((int)year, (int)month, (int)day), FormulaFieldType.Date);
            }
            catch (ArgumentOutOfRangeException)
            {
                return Result.FromError("Invalid date for DATE function : " + context.GetText());
            }
        }
    }
}
