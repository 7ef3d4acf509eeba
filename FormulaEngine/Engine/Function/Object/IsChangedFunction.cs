/*
 * Implements ISCHANGED. It takes the raw source text of its single argument as a field key,
 * instead of using the argument's evaluated value, and asks the formula context whether that field
 * changed. Create mode always answers false, Edit and Read modes use IsValueChanged, and other
 * modes yield an error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;
using FormulaEngine.Parser.Generated;

namespace FormulaEngine.Engine.Function.Object
{
    internal class IsChanged : VelririxFunction
    {
        public IsChanged() : base("ISCHANGED", 1) { }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            if (!(context is VelririxGrammarParser.ParameterizedFunctionContext function)) return Result.FromError("Invalid argument for ISCHANGED function : " + context.GetText());

            var next = function.expr(0);
            var fieldName = next.GetText();
            // Only plain keys are accepted: empty text, or text containing "$" or ".", produces an
            // error before the mode is consulted.
            if (string.IsNullOrEmpty(fieldName) || fieldName.Contains("$") || fieldName.Contains(".")) return Result.FromError("Field accessor is not a simple field key : " + fieldName);
            var formulaContext = visitor.FormulaContext;

            switch (formulaContext.Mode)
            {
                case Mode.Create:
                    return Result.FromValue(false);
                case Mode.Edit:
                case Mode.Read:
                    return Result.FromValue(formulaContext.IsValueChanged(fieldName));
                default:
                    return Result.FromError($"PriorValue({fieldName}) can not be determined because mode is {formulaContext.Mode.ToString()}");
            }
        }
    }
}
