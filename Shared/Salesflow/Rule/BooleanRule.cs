/*
 * Combines child rules as "and", "not", or "or", which also covers any other type value. Every
 * child is evaluated against the same context. "and" and "not" report only a flag with a null
 * context, while "or" returns the most recent of the matching contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Shared.Salesflow.Rule
{
    public class BooleanRule : SalesflowRule
    {
        private string Type =>
            Rule.TryGetValue("type", out var value) ? value.ToString() : null;

        /// <summary>
        /// Rebuilt from the JSON on each access, so the count in the "and" branch comes from a
        /// fresh list.
        /// </summary>
        private List<SalesflowRule> ChildRules =>
            Rule.TryGetValue("childRules", out var value) && value.Type == JTokenType.Array ?
                value.Values<JObject>().Select(child => From(child.ToObject<JObject>(), ServiceInteractions)).ToList()
                : new List<SalesflowRule>(0);

        public BooleanRule(JObject rule, IServiceInteractions serviceInteractions) : 
            base(rule, serviceInteractions)
        {
        }

        public override Tuple<SalesflowContext, bool> GetMatchingContext(SalesflowContext context)
        {
            var matching = 
                ChildRules.Select(rule => rule.GetMatchingContext(context)).Where(tuple => tuple.Item2).ToList();

            // "not" succeeds only when no child matches.
            if (Type == "not")
            {
                return new Tuple<SalesflowContext, bool>(null, !matching.Any());
            }

            if (!matching.Any())
            {
                return new Tuple<SalesflowContext, bool>(null, false);
            }

            // "and" succeeds only when every child reports a match.
            if (Type == "and")
            {
                return new Tuple<SalesflowContext, bool>(null, ChildRules.Count == matching.Count);
            }
            
            // Example: in the chain C3 -> C2 -> C1, children match C2 and C3. C2 is picked first.
            // C3 then replaces it, because C3 is not found when walking back from C2. The result
            // is (C3, true).
            SalesflowContext deepestMatching = null;
            foreach (var (matchingContext, _) in matching)
            {
                if (deepestMatching != null && IsChildOf(matchingContext, deepestMatching))
                {
                    continue;
                }
                else
                {
                    deepestMatching = matchingContext;
                }
            }

            return new Tuple<SalesflowContext, bool>(deepestMatching, true);
        }

        /// <summary>
        /// Returns true when the first argument is the second one or lies earlier in its
        /// PreviousContext chain. The caller passes the candidate first and the current pick
        /// second.
        /// </summary>
        private static bool IsChildOf(SalesflowContext parent, SalesflowContext child)
        {
            for (var current = child; current != null; current = current.PreviousContext)
            {
                if (current == parent)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
