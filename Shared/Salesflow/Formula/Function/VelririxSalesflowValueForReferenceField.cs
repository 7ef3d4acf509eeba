/*
 * Formula function that resolves a reference field on the action object to the first original
 * salesflow context item of a type the field refers to. The field is found by appending
 * "_velririx" to the argument's raw text. Its metadata is read for the action object's model type
 * from the metadata provider.
 */
using System.Collections.Generic;
using System.Linq;
using Antlr4.Runtime;
using FormulaEngine.Engine;
using FormulaEngine.Parser.Generated;
using Newtonsoft.Json.Linq;
using Shared.Metadata;

namespace Shared.Salesflow.Formula.Function
{
    public class VelririxSalesflowValueForReferenceField : SalesflowAwareFunction
    {
        protected override Result ValidateAndExecuteFunction(VelririxExpressionVisitor visitor,
            VelririxGrammarParser.ParameterizedFunctionContext context)
        {
            var exprContexts = context.expr();
            if (!ValidateArgumentCount(exprContexts.Length))
            {
                return Result.FromError($"Too many or less arguments for {FunctionName} function");
            }

            // Arguments are passed as their unevaluated text, so a field name like who_id arrives
            // as the string "who_id".
            var results = exprContexts.Select(exprContext =>
                Result.FromValue(exprContext.GetText())).ToList();

            if (!ValidateArguments(results, out var error))
            {
                return error;
            }

            return Execute(visitor, context, results);
        }

        public VelririxSalesflowValueForReferenceField() : base(nameof(VelririxSalesflowValueForReferenceField), 1)
        {
        }

        protected override Result Execute(SalesflowFormulaContext formulaContext, List<Result> results)
        {
            string fieldName = (string) results[0].Value;
            if (fieldName == null)
            {
                return Result.FromError("FieldName can't be null.");
            }

            var actionObjectType = formulaContext.ActionObjectModelType;
            var objectMetadata = formulaContext.MetadataProvider?.GetObjectMetadata(actionObjectType);
            // A missing metadata provider or missing object metadata also ends in the
            // field-not-found error, which names both the plain and the suffixed field.
            var field = objectMetadata?.GetFieldDef(fieldName + "_velririx");
            if (field == null)
            {
                return Result.FromError($"Field not found : {fieldName} / {fieldName}_velririx");
            }

            var modelTypes = field.ReferenceTo;
            if (modelTypes == null || !modelTypes.Any())
            {
                return Result.FromError("No Supported modelTypes are not available.");
            }
            // If no item matches, the null is still returned as a value, whereas the model-types
            // function reports an error in that case.
            var value = GetFirstOriginalItemOfType(formulaContext.SalesflowContext, modelTypes);
            return Result.FromValue(value, FormulaFieldType.ParsableVelririxObject);
        }
    }
}
