/*
 * Implements TEXT, which turns a number, date or picklist value into a Text result. Numbers and
 * dates are formatted with the invariant culture and wrapped in a Result.Null whose Value holds
 * the string. A null input becomes the "NullText" marker, and picklist strings pass through as
 * plain text. Booleans and non-picklist strings produce an error.
 */
using System.Collections.Generic;
using System.Globalization;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Text
{
    internal class Text : VelririxFunction
    {
        public Text() : base("TEXT", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var result = results[0];
            var metadata = result.Metadata;
            switch (result.Value)
            {
                case Result.Null n:
                    return Result.FromValue(new Result.Null(null) { Value = "NullText" }, FormulaFieldType.Text);
                case decimal number:
                    // Decimal formatting keeps the value's scale, and the invariant culture always
                    // uses "." as the separator, so 3.50m becomes "3.50".
                    return Result.FromValue(new Result.Null(null) { Value = number.ToString(CultureInfo.InvariantCulture) }, FormulaFieldType.Text);
                case bool _:
                    return Result.FromError("Incorrect parameter type for function 'Text()'. Expected Number, Date, DateTime, received Boolean");
                case string text when metadata != null && metadata.Type == FormulaFieldType.PickList:
                    return Result.FromValue(text, FormulaFieldType.Text);
                case string _:
                    return Result.FromError("Incorrect parameter type for function 'Text()'. Expected Number, Date, DateTime, received Text");
                case System.DateTime dateTime:
                    return Result.FromValue(new Result.Null(null) { Value = dateTime.ToString(CultureInfo.InvariantCulture) }, FormulaFieldType.Text);
                default:
                    // Values of any other type are formatted with their own ToString.
                    return Result.FromValue(new Result.Null(null) {Value = result.Value.ToString()}, FormulaFieldType.Text);
            }
        }
    }
}
