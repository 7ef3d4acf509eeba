/*
 * Wraps a metadata validation rule whose formula evaluates to true when a record is in error. From
 * copies the name, formula and message and keeps only one dot-separated segment of the display
 * field. HasError parses and evaluates the formula against the given context, stores the Result,
 * and reports an error only for a valid, non-null boolean true.
 */
using FormulaEngine.Engine;

using System;
using System.Threading.Tasks;

namespace ViewModel.Validation 
{
    public sealed class ValidationRule
    {
        /// <summary>
        /// Formula equation to calculate to determine error (Boolean)
        /// </summary>
        public readonly string Rule;
        /// <summary>
        /// Validation rule Error Message
        /// </summary>
        public readonly string ErrorMessage;
        public readonly string FieldName;

        public readonly string Name;

        public Result Result { get; private set; }
        
        /// <summary>
        /// Private constructor so only we can create a ValidationRule
        /// </summary>
        /// <see cref="From(Shared.Metadata.ValidationRule)"/>
        private ValidationRule(string ruleName, string formula, string errorMessage, string fieldName)
        {
            Name = ruleName;
            Rule = formula;
            ErrorMessage = errorMessage;
            // For example, "Account.Name" becomes "Name", and with more dots only the second
            // segment is kept, so "a.b.c" gives "b".
            FieldName = !string.IsNullOrWhiteSpace(fieldName) &&
                fieldName.Contains(".") ? fieldName.Split('.')[1] : fieldName;
        }
        
        public async Task<bool> HasError(IFormulaContext formulaContext)
        {
            var velririxFormula = VelririxFormula.From(Rule, false);
            Result = await velririxFormula.EvaluateAsync(formulaContext);
            // A result that fails IsValidAndNotNull, or that is not a boolean, counts as no error.
            return Result.IsValidAndNotNull() && Result.Value is bool b && b;
        }
        
        public static ValidationRule From(Shared.Metadata.ValidationRule rule)
        {
            var fieldName = rule.ErrorDisplayField;
            return new ValidationRule(rule.Name, rule.ErrorConditionFormula, rule.ErrorMessage,
                (!string.IsNullOrWhiteSpace(fieldName) && fieldName.Contains(".") ? fieldName.Split('.')[1] : fieldName));
        }
        
    }
}
