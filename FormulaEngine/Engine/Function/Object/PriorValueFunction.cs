/*
 * Implements PRIORVALUE. It takes the raw source text of its single argument as a field key and
 * fetches that field's previous value from the formula context. Create mode returns an empty
 * string carrying the argument's metadata, Edit and Read modes delegate to GetPreviousValue, and
 * other modes yield an error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;
using FormulaEngine.Parser.Generated;

namespace FormulaEngine.Engine.Function.Object
{
    internal class PriorValue : VelririxFunction
    {
        public PriorValue() : base("PRIORVALUE", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            if (!(context is VelririxGrammarParser.ParameterizedFunctionContext function)) return Result.FromError("Invalid argument for PRIORVALUE function : " + context.GetText());

            var next = function.expr(0);
            var fieldName = next.GetText();
            // Keys that are empty or contain "$" or "." are rejected before the mode is checked.
            if (string.IsNullOrEmpty(fieldName) || fieldName.Contains("$") || fieldName.Contains(".")) return Result.FromError("Field accessor is not a simple field key : " + fieldName);
            var formulaContext = visitor.FormulaContext;

            switch (formulaContext.Mode)
            {
                case Mode.Create:
                    return Result.FromValue("", results[0].Metadata);
                case Mode.Edit:
                case Mode.Read:
                    return formulaContext.GetPreviousValue(fieldName);
                default:
                    return Result.FromError($"PriorValue({fieldName}) can not be determined because mode is {formulaContext.Mode.ToString()}");
            }
        }
    }
}
