/*
 * Collects default-value formula outcomes in a list and publishes validation-rule outcomes as
 * events right away. NotifyDefaultValues sends a reset event first, then each stored default-value
 * event in the order it was added. Stored entries stay in the list after they are published, so a
 * later call sends them again. ClearValidationRulesSummary publishes a cycle event that marks the
 * start of a new validation pass.
 */
using System.Collections.Generic;
using FormulaEngine.Engine;
using Shared;

namespace ViewModel.Formula
{
    public class FormulaSummary
    {
        private readonly IServiceInteractions _serviceInterface;
        private readonly List<DefaultValueFormulaEvent> _formulaEvents;

        public FormulaSummary(IServiceInteractions serviceInterface)
        {
            _serviceInterface = serviceInterface;
            _formulaEvents = new List<DefaultValueFormulaEvent>();
        }

        /// <summary>
        /// Result holds the value text only when the result is valid and non-null; otherwise Result
        /// is empty and ErrorMessage holds result.Message(), so exactly one of the two is filled.
        /// </summary>
        public void AddDefaultValueFormulaSummary(string fieldName, string fieldType, string formula, Result result)
        {
            var summary = new DefaultValueFormulaEvent
            {
                FieldName = fieldName,
                FieldType = fieldType,
                Formula = formula,
                Result = result.IsValidAndNotNull() ? result.Value.ToString() : "",
                ErrorMessage = result.IsValidAndNotNull() ? "" : result.Message()
            };
            _formulaEvents.Add(summary);
        }

        /// <summary>
        /// Records a value that was set directly rather than computed: Formula gets the fixed label
        /// "Action Override", a null value leaves Result null rather than empty, and no error is
        /// recorded.
        /// </summary>
        public void AddDefaultValueFormulaSummary(string fieldName, string fieldType, object value)
        {
            var summary = new DefaultValueFormulaEvent
            {
                FieldName = fieldName,
                FieldType = fieldType,
                Formula = "Action Override",
                Result = value != null ? value.ToString() : null,
                ErrorMessage = "",
            };
            _formulaEvents.Add(summary);
        }

        public void ClearValidationRulesSummary()
        {
            _serviceInterface.AppEvents.NotifyEvent(new ValidationCycleFormulaEvent());
        }

        public void AddValidationRuleSummary(string name, string formula, string errorLocation, Result result)
        {
            // Validation outcomes are published at once rather than stored like default values.
            _serviceInterface.AppEvents.NotifyEvent(new ValidationRuleFormulaEvent
            {
                RuleName = name,
                Formula = formula,
                Result = result.IsValidAndNotNull() ? result.Value.ToString() : "",
                ErrorMessage = result.IsValidAndNotNull() ? "" : result.Message()
            });
        }

        public void NotifyDefaultValues()
        {
            _serviceInterface.AppEvents.NotifyEvent(new ResetFormulaEvent());
            foreach (var formulaEvent in _formulaEvents)
            {
                _serviceInterface.AppEvents.NotifyEvent(formulaEvent);
            }
        }
    }
}
