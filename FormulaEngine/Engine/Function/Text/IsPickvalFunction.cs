/*
 * Implements ISPICKVAL by comparing two values with object.Equals. When either result lacks
 * metadata, the comparison runs with no type check. Otherwise a PickList left side must pair with
 * a Text or PickList right side and a MultiPicklist with a MultiPicklist, and any other pairing
 * yields an error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Text
{
    internal class IsPickval : VelririxFunction
    {
        public IsPickval() : base("ISPICKVAL", 2) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var left = results[0].Value;
            var leftMetaData = results[0].Metadata;
            var right = results[1].Value;
            var rightMetaData = results[1].Metadata;
            
            if (leftMetaData == null || rightMetaData == null) return Result.FromValue(object.Equals(left, right));
            
            switch (leftMetaData.Type)
            {
                case FormulaFieldType.PickList when rightMetaData.Type == FormulaFieldType.Text || rightMetaData.Type == FormulaFieldType.PickList:
                case FormulaFieldType.MultiPicklist when rightMetaData.Type == FormulaFieldType.MultiPicklist:
                    // For strings, object.Equals compares by value and is case-sensitive, so "Red"
                    // matches "Red" but not "red".
                    return Result.FromValue(object.Equals(left, right));
            }

            return Result.FromError("Invalid arguments for ISPICKVAL function : " + context.GetText());
        }
    }
}
