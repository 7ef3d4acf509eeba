/*
 * Base of the rule tree. From picks a subclass by the JSON "type" value, and missing, null or
 * unrecognized types become UnknownRule. Each rule returns a context (or null) together with a
 * flag saying whether anything matched. Evaluate only forwards to GetMatchingContext.
 */
using System;
using FormulaEngine.Engine;
using Newtonsoft.Json.Linq;
using Shared.Salesflow.Formula;

namespace Shared.Salesflow.Rule
{
    public abstract class SalesflowRule
    {
        protected readonly JObject Rule;
        protected readonly IServiceInteractions ServiceInteractions;

        protected SalesflowRule(JObject rule, IServiceInteractions serviceInteractions)
        {
            Rule = rule;
            ServiceInteractions = serviceInteractions;
        }

        public Tuple<SalesflowContext, bool> Evaluate(SalesflowContext context)
        {
            return GetMatchingContext(context);
        }

        /// <summary>
        /// BooleanRule and SequentialRule call this again for their children, passing the same
        /// service object.
        /// </summary>
        public static SalesflowRule From(JObject rule, IServiceInteractions serviceInteractions = null) => 
            rule.TryGetValue("type", out var value) && value.Type != JTokenType.Null ? value.ToString() switch
            {
                "and" or "or" or "not" => new BooleanRule(rule, serviceInteractions),
                "sequential" => new SequentialRule(rule, serviceInteractions),
                "basic" => new BasicRule(rule, serviceInteractions),
                _ => new UnknownRule(rule, serviceInteractions)
            } : new UnknownRule(rule, serviceInteractions);

        public abstract Tuple<SalesflowContext, bool> GetMatchingContext(SalesflowContext context);
    }
}
