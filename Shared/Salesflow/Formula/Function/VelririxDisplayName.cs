/*
 * Formula function that returns the display name of the object an ID-type field points to.
 * Arguments reach Execute as raw expression text rather than evaluated values. The field name gets
 * "_velririx" appended to find lookup metadata on the action object, and the model types it
 * references select an object from the salesflow context.
 */
using System.Collections.Generic;
using System.Linq;
using Antlr4.Runtime;
using FormulaEngine.Engine;
using FormulaEngine.Parser.Generated;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;

namespace Shared.Salesflow.Formula.Function
{
    public class VelririxDisplayName : SalesflowAwareFunction
    {
        protected override Result ValidateAndExecuteFunction(VelririxExpressionVisitor visitor,
            VelririxGrammarParser.ParameterizedFunctionContext context)
        {
            var exprContexts = context.expr();
            if (!ValidateArgumentCount(exprContexts.Length))
            {
                return Result.FromError($"Too many or less arguments for {FunctionName} function");
            }

            // Each argument's source text becomes the value as it is, so
            // VelririxDisplayName(who_id) yields the string "who_id", not that field's value.
            var results = exprContexts.Select(exprContext =>
                Result.FromValue(exprContext.GetText())).ToList();

            if (!ValidateArguments(results, out var error))
            {
                return error;
            }

            return Execute(visitor, context, results);
        }

        public VelririxDisplayName() : base(nameof(VelririxDisplayName), 1)
        {
        }

        protected override Result Execute(SalesflowFormulaContext formulaContext, List<Result> results)
        {
            //VelririxDisplayName(name_of_id_type_field)
            //For example VelririxDisplayName(who_id) would give you the name of the same ID.

            var idName = results[0].Value as string;
            // With who_id this looks up the metadata field "who_id_velririx"; missing metadata and
            // a missing field both lead to the error below.
            var lookupField =
                formulaContext.GetSalesflowActionObjectMetadata()?.GetFieldDef(idName + "_velririx");
            if (lookupField == null)
            {
                return Result.FromError($"Couldn't find field metadata for field : {idName}");
            }

            var referenceModelTypes = lookupField.ReferenceTo;
            if (!referenceModelTypes.Any())
            {
                return Result.FromError("No modelTypes are supported for this field");
            }

            if (GetVelririxObjectMatchingModelTypes(formulaContext.SalesflowContext, referenceModelTypes) is CruxObject obj)
            {
                return Result.FromValue(obj.Display);
            }

            // If no object is found, or the object found is not a CruxObject, the result is a null
            // value rather than an error.
            return Result.FromValue(null);
        }
    }
}
