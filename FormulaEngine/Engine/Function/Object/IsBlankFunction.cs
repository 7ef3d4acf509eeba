/*
 * Implements ISBLANK, returning a Boolean that tells whether the single argument is blank. Null
 * results and empty strings count as blank, while numbers and dates never do. Boolean arguments
 * and arguments whose metadata marks them as a picklist are rejected with an error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Object
{
    internal class IsBlank : VelririxFunction
    {
        public IsBlank() : base("ISBLANK", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var result = results[0];
            var value = result.Value;
            var metadata = result.Metadata;

            switch (value)
            {
                case Result.Null n when metadata != null && metadata.Type == FormulaFieldType.PickList:
                    return Result.FromError("Incorrect argument type for function 'IsBlank()'.");
                case Result.Null n:
                    // A null result counts as blank when its inner Value is null or the "NullText"
                    // marker that TEXT produces for a null input, so ISBLANK(TEXT(x)) stays true
                    // when x is null.
                    return Result.FromValue(n.Value == null || n.Value.Equals("NullText"));
                case decimal _:
                    return Result.FromValue(false, FormulaFieldType.Boolean);
                case bool _:
                    return Result.FromError("Incorrect argument type for function 'IsBlank()'.");
                case string str when metadata != null && metadata.Type == FormulaFieldType.PickList:
                    return Result.FromError("Incorrect argument type for function 'IsBlank()'.");
                case string str:
                    return Result.FromValue(string.IsNullOrEmpty(str));
                case System.DateTime _:
                    return Result.FromValue(false, FormulaFieldType.Boolean);
                default:
                    // Values of any other type are treated as not blank unless their metadata
                    // marks them as a picklist.
                    if (metadata != null && metadata.Type == FormulaFieldType.PickList)
                    {
                        return Result.FromError("Incorrect argument type for function 'IsBlank()'.");
                    }

                    return Result.FromValue(false, FormulaFieldType.Boolean);
            }
        }
    }
}
