/*
 * Formula function that treats its string arguments as model type names and returns the first
 * original salesflow context item of those types as a parsable object.
 */
using System.Collections.Generic;
using System.Linq;
using FormulaEngine.Engine;

namespace Shared.Salesflow.Formula.Function
{
    public class VelririxSalesflowValueForModelTypes : SalesflowAwareFunction
    {
        public VelririxSalesflowValueForModelTypes() : base(nameof(VelririxSalesflowValueForModelTypes), -1)
        {
        }

        protected override Result Execute(SalesflowFormulaContext formulaContext, List<Result> results)
        {
            // Arguments whose value is not a string are dropped without error before the lookup.
            var requestedModelTypes = results.Where(r => r.Value is string).Select(r => r.Value.ToString()).ToList();
            var itemOfType = GetFirstOriginalItemOfType(formulaContext.SalesflowContext, requestedModelTypes);
            return itemOfType != null
                ? Result.FromValue(itemOfType, FormulaFieldType.ParsableVelririxObject)
                : Result.FromError("No matching modelType found in salesflow context chain.");
        }
    }
}
