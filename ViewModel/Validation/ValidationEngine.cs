using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FormulaEngine;
using FormulaEngine.Engine;
using Shared;
using Shared.Formula;
using ViewModel.Formula;

namespace ViewModel.Validation
{
    /// <summary>
    /// Evaluates an object's validation rules through the formula engine against the record being edited.
    /// A rule whose formula is true is broken: its message is kept in <see cref="Errors"/>, keyed by the
    /// field the rule names (an empty key for a rule shown at the top of the page).
    /// </summary>
    public class ValidationEngine
    {
        private readonly ValidationRule[] _rules;
        private readonly IAccessorResolver _accessorResolver;
        private readonly FormulaSummary _formulaSummary;

        /// <summary>
        /// Creates the engine.
        /// </summary>
        /// <param name="rules">The object's validation rules.</param>
        /// <param name="accessorResolver">The record being edited: resolves the fields the formulas name.</param>
        /// <param name="serviceInterface">The services of the screen that owns the record.</param>
        /// <param name="formulaSummary">Where each evaluated rule is reported for the developer console; may be null.</param>
        public ValidationEngine(ValidationRule[] rules, IAccessorResolver accessorResolver, IServiceInteractions serviceInterface, FormulaSummary formulaSummary)
        {
            // A null rule list counts as no rules, so every check then finds nothing broken and
            // Errors stays empty.
            _rules = rules ?? new ValidationRule[] { };
            _accessorResolver = accessorResolver;
            _formulaSummary = formulaSummary;
        }

        /// <summary>
        /// Whether the rules are checked at all.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// The broken rules of the last check: field name (or empty) and message.
        /// </summary>
        public KeyValuePair<string, string>[] Errors { get; private set; } = new KeyValuePair<string, string>[] { };

        /// <summary>
        /// Evaluates every rule against the record.
        /// </summary>
        /// <param name="includeTopErrors">Whether a broken rule that names no field counts as an error.</param>
        /// <returns>Whether a rule is broken.</returns>
        public async Task<bool> HasErrors(bool includeTopErrors = true)
        {
            // When disabled, errors from an earlier check are cleared as well, and the record
            // always passes.
            if (!Enabled)
            {
                Errors = new KeyValuePair<string, string>[] { };
                return false;
            }

            var errors = new List<KeyValuePair<string, string>>();
            // One context serves every rule of this check. It reads the record through the
            // resolver, so each rule sees the field values as they are when it runs.
            var context = new ValidationFormulaContext(_accessorResolver);

            foreach (var rule in _rules)
            {
                // Rules run one at a time in their given order, so Errors keeps that order.
                var broken = await rule.HasError(context);
                _formulaSummary?.AddValidationRuleSummary(rule.Name, rule.Rule,
                    string.IsNullOrWhiteSpace(rule.FieldName) ? "Top of Page" : rule.FieldName, rule.Result);

                if (broken)
                {
                    // A null field name is stored as an empty key, the same as a top-of-page rule.
                    errors.Add(new KeyValuePair<string, string>(rule.FieldName ?? string.Empty, rule.ErrorMessage));
                }
            }

            Errors = errors.ToArray();

            // Errors always holds every broken rule, and includeTopErrors only changes the answer.
            // With one top-of-page error and includeTopErrors false, this returns false while
            // Errors has one entry.
            return Errors.Any(e => includeTopErrors || !string.IsNullOrWhiteSpace(e.Key));
        }

        /// <summary>
        /// The context of a validation rule: a boolean formula over the record.
        /// </summary>
        private sealed class ValidationFormulaContext : IFormulaContext
        {
            private readonly IAccessorResolver _accessorResolver;

            public ValidationFormulaContext(IAccessorResolver accessorResolver)
            {
                _accessorResolver = accessorResolver;
            }

            /// <summary>
            /// A validation formula is never a calculated field.
            /// </summary>
            public bool IsCalculated => false;

            public BlankBehavior BlankBehavior => BlankBehavior.TreatAsBlank;

            public int NumberOfDigitsBeforeDecimal => 18;

            public int NumberOfDigitsAfterDecimal => 2;

            public Mode Mode => _accessorResolver.GetMode();

            public FormulaFieldType FieldType => FormulaFieldType.Boolean;

            public bool IsValueChanged(string fieldName)
            {
                // Compares the previous value with the current one. Two nulls count as unchanged.
                var previous = GetPreviousValue(fieldName)?.Value;
                var current = Resolve(new AccessorComponent(fieldName, null, false))?.Value;
                return !Equals(previous, current);
            }

            public Result GetPreviousValue(string fieldName)
            {
                return _accessorResolver.GetFieldValue(fieldName, true);
            }

            public Result Resolve(params AccessorComponent[] accessors)
            {
                return _accessorResolver.Resolve(accessors);
            }
        }
    }
}
