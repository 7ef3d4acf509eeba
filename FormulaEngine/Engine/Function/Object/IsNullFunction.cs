/*
 * Implements ISNULL, which returns true for null results, with exceptions that depend on the
 * argument's field metadata. Numbers, strings and dates never count as null. Boolean arguments,
 * and arguments whose metadata marks them as a picklist, produce an error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Object
{
    internal class IsNull : VelririxFunction
    {
        public IsNull() : base("ISNULL", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var result = results[0];
            var left = result.Value;
            var metadata = result.Metadata;

            switch (left)
            {
                case Result.Null n when metadata != null && metadata.Type == FormulaFieldType.PickList:
                    return Result.FromError("Incorrect argument type for function 'IsNull()'.");
                case Result.Null n:
                    // Null results typed as Reference or MultiPicklist report false, so ISNULL on
                    // an empty Reference field is false while a null Number field is true. A null
                    // result without metadata reports true.
                    return metadata != null && metadata.Type == FormulaFieldType.Reference || metadata != null && metadata.Type == FormulaFieldType.MultiPicklist
                        ? Result.FromValue(false)
                        : Result.FromValue(true);
                case decimal _:
                    return Result.FromValue(false);
                case bool _:
                    return Result.FromError("Incorrect argument type for function 'IsNull()'.");
                case string str when metadata != null && metadata.Type == FormulaFieldType.PickList:
                    return Result.FromError("Incorrect argument type for function 'IsNull()'.");
                case string str:
                    return Result.FromValue(false);
                case System.DateTime _:
                    return Result.FromValue(false);
                default:
                    // Values of other types report false, except when their metadata marks them as
                    // a picklist.
                    if (metadata != null && metadata.Type == FormulaFieldType.PickList)
                    {
                        return Result.FromError("Incorrect argument type for function 'IsNull()'.");
                    }

                    return Result.FromValue(false);
            }
        }
    }
}
