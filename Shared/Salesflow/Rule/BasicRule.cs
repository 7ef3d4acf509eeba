/*
 * Tests one JSON-defined condition against a chain of contexts, walking from the newest back
 * through PreviousContext. A context passes when three checks hold: its mode is listed in "modes",
 * its model types satisfy the "modelTypes" setting, and the optional formula evaluates to true.
 * GetMatchingContext counts how many consecutive contexts pass and accepts the run only if the
 * count lies between "minCount" and "maxCount". Every setting is read from the JSON again on each
 * access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FormulaEngine.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Salesflow.Formula;

namespace Shared.Salesflow.Rule
{
    public class BasicRule : SalesflowRule
    {
        private string Formula =>
            Rule.TryGetValue("formula", out var value) ? value.ToString() : null;

        /// <summary>
        /// An absent minCount means 0, so the rule can succeed with no matching context at all.
        /// </summary>
        private int MinCount =>
            !Rule.TryGetValue("minCount", out var value) ? 0 : value.ToObject<int>();

        /// <summary>
        /// An absent maxCount means no upper limit.
        /// </summary>
        private int MaxCount =>
            !Rule.TryGetValue("maxCount", out var value) ? int.MaxValue : value.ToObject<int>();

        private IEnumerable<string> Modes =>
            Rule.TryGetValue("modes", out var value) && value.Type == JTokenType.Array ?
                value.Values<string>() : new string[0];

        private JObject ModelTypesJson =>
            Rule.TryGetValue("modelTypes", out var value) && value.Type == JTokenType.Object ?
                value.ToObject<JObject>() : new JObject();

        private string ModelTypeMode =>
            !ModelTypesJson.TryGetValue("mode", out var value) ? "" : value.ToString();

        /// <summary>
        /// Gives the types that the model-type check compares against. Whitelist and blacklist use
        /// the literal list, and referenceField uses the types the named field refers to.
        /// </summary>
        private IEnumerable<string> ModelTypesList
        {
            get
            {
                switch (ModelTypeMode)
                {
                    case "whitelist":
                    case "blacklist":
                        return ModelTypesJson.TryGetValue("list", out var list) && list.Type == JTokenType.Array
                            ? list.Values<string>()
                            : new string[0];
                    case "referenceField":
                        if (!ModelTypesJson.TryGetValue("modelType", out var modelType) ||
                            !ModelTypesJson.TryGetValue("fieldKey", out var fieldKey))
                        {
                            return new string[0];
                        }

                        // The metadata lookup runs on every access, which happens once for each
                        // model type checked in HasValidModelType.
                        var modelObject = ServiceInteractions.MetadataProvider.GetObjectMetadata(modelType.ToString());

                        var field = modelObject != null ? modelObject.GetFieldDef(fieldKey.ToString()) : null;

                        // When the plain key finds no field, the same key with the "_velririx"
                        // suffix is tried.
                        if (field == null)
                        {
                            field = modelObject?.GetFieldDef(fieldKey.ToString() + "_velririx");
                        }

                        return field != null
                            ? field.ReferenceTo
                            : new string[0];
                    default:
                        return new string[0];
                }
            }
        }

        public BasicRule(JObject rule, IServiceInteractions serviceInteractions) :
            base(rule, serviceInteractions)
        {
        }

        /// <summary>
        /// Example: minCount 2 and contexts C3 (newest), C2, C1, where C3 and C2 pass and C1 fails.
        /// The loop counts 2, stops at C1 and returns (C2, true), C2 being the oldest matched
        /// context. With zero matches and minCount 0, the result is the input context paired with
        /// false.
        /// </summary>
        public override Tuple<SalesflowContext, bool> GetMatchingContext(SalesflowContext context)
        {
            var next = context;
            var matchCount = 0;
            var matched =
                context;
            while (EvaluateBasicRule(next))
            {
                matched = next;
                ++matchCount;
                // Stops once the upper limit is reached, so the count never passes a positive
                // MaxCount. It also stops at the start of the chain.
                if (matchCount >= MaxCount || next.PreviousContext == null)
                {
                    break;
                }
                next = next.PreviousContext;
            }

            return matchCount >= MinCount && matchCount <= MaxCount ? new Tuple<SalesflowContext, bool>(matched, matchCount > 0)
                : new Tuple<SalesflowContext, bool>(null, false);
        }

        private bool EvaluateBasicRule(SalesflowContext context)
        {
            return HasValidMode(context) && HasValidModelType(context) && HasValidFormula(context);
        }

        private bool HasValidMode(SalesflowContext context)
        {
            // Each mode maps to a lowercase name in the JSON array; a mode that isn't listed fails
            // the rule.
            switch (context.SalesflowMode)
            {
                case Context.Mode.List:
                    return Modes.Contains("list");
                case Context.Mode.Viewed:
                    return Modes.Contains("viewed");
                case Context.Mode.Created:
                    return Modes.Contains("created");
                case Context.Mode.Edited:
                    return Modes.Contains("edited");
                case Context.Mode.Occurred:
                    return Modes.Contains("occurred");
                default:
                    return false;
            }
        }

        private bool HasValidModelType(SalesflowContext context)
        {
            // referenceField and whitelist need at least one of the context's types in the list.
            // Blacklist needs none in the list, which an empty ModelObjects satisfies. Any other
            // mode, including none given, fails.
            switch (ModelTypeMode)
            {
                case "referenceField":
                case "whitelist":
                    return context.ModelObjects.Any(modelType => ModelTypesList.Contains(modelType));
                case "blacklist":
                    return context.ModelObjects.All(modelType => !ModelTypesList.Contains(modelType));
                default:
                    return false;
            }
        }

        private bool HasValidFormula(SalesflowContext context)
        {
            // With no formula, this check adds no condition.
            if (string.IsNullOrEmpty(Formula))
            {
                return true;
            }

            var formulaContext = SalesflowFormulaContext.From(context, ServiceInteractions);

            var formula = VelririxFormula.From(Formula);

            var result = formula.Evaluate(formulaContext);

            // Only a valid boolean true passes. Errors, null and non-boolean results all fail.
            return result.IsValidAndNotNull() && result.Value is bool b && b;
        }
    }
}
