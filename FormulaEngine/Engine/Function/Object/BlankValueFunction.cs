/*
 * Implements BLANKVALUE, which returns its second argument in place of a blank first argument. The
 * case is chosen by the first argument's runtime value, and the field types in both results'
 * metadata are then compared. When either result lacks metadata the type checks are skipped and
 * only blankness decides. A non-blank first result is returned unchanged when the types fit, while
 * Boolean values and mismatched types produce an error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Object
{
    internal class BlankValue : VelririxFunction
    {
        public BlankValue() : base("BLANKVALUE", 2) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var result1 = results[0];
            var left = result1.Value;
            var leftMetadata = result1.Metadata;
            var result2 = results[1];
            var rightMetadata = result2.Metadata;

            switch (left)
            {
                // A null first value falls back to the second result, except for Boolean and
                // picklist fields, which are rejected, and Reference fields, which return the null
                // first result as it is.
                case Result.Null _:
                    if (leftMetadata == null) return result2;
                    if (rightMetadata == null) return result2;
                    switch (leftMetadata.Type)
                    {
                        case FormulaFieldType.Boolean:
                        case FormulaFieldType.PickList:
                        case FormulaFieldType.MultiPicklist:
                            return Result.FromError("Invalid argument for BLANKVALUE function : " + context.GetText());
                        case FormulaFieldType.Reference:
                            return result1;
                        default:
                            // Other field types fall back only when both sides declare the same
                            // type. For example, a null Number with a Number default returns the
                            // default, but with a Text default it gives an error.
                            return leftMetadata.Type == rightMetadata.Type ? result2 : Result.FromError("Invalid argument for BLANKVALUE function : " + context.GetText());
                    }

                // A decimal is never blank, so it is returned itself, as long as both sides are
                // Number fields.
                case decimal _:
                    if (leftMetadata == null) return result1;
                    if (rightMetadata == null) return result1;
                    return leftMetadata.Type == FormulaFieldType.Number && rightMetadata.Type == FormulaFieldType.Number
                        ? result1
                        : Result.FromError("Invalid argument for BLANKVALUE function : " + context.GetText());
                case bool _:
                    return Result.FromError("Invalid argument for BLANKVALUE function : " + context.GetText());
                // Text counts as blank when it is null or empty, so "" with a Text default returns
                // the default and "abc" returns itself.
                case string text:
                    if (leftMetadata == null)
                    {
                        return string.IsNullOrEmpty(text) ? result2 : result1;
                    }
                    if (rightMetadata == null)
                    {
                        return string.IsNullOrEmpty(text) ? result2 : result1;
                    }
                    return leftMetadata.Type == FormulaFieldType.Text && rightMetadata.Type == FormulaFieldType.Text
                        ? string.IsNullOrEmpty(text) ? result2 : result1
                        : Result.FromError("Invalid argument for BLANKVALUE function : " + context.GetText());
                case System.DateTime _:
                {
                    if (leftMetadata == null) return result1;
                    if (rightMetadata == null) return result1;
                    switch (leftMetadata.Type)
                    {
                        case FormulaFieldType.Date when rightMetadata.Type == FormulaFieldType.Date:
                        case FormulaFieldType.DateTime when rightMetadata.Type == FormulaFieldType.DateTime:
                            return result1;
                    }

                    return Result.FromError("Invalid argument for BLANKVALUE function : " + context.GetText());
                }
                default:
                    return result1;
            }
        }
    }
}
