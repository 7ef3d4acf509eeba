/*
 * Used for rule types that From does not recognize; it never matches and returns a null context
 * with false.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Shared.Salesflow.Rule
{
    public class UnknownRule : SalesflowRule
    {
        public UnknownRule(JObject rule, IServiceInteractions serviceInteractions) : 
            base(rule, serviceInteractions)
        {
        }

        public override Tuple<SalesflowContext, bool> GetMatchingContext(SalesflowContext context)
        {
            return new Tuple<SalesflowContext, bool>(null, false);
        }
    }
}
