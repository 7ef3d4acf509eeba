/*
 * Matches child rules in order, moving backwards through time. The children are reversed once and
 * cached, so the last child in the JSON is tried against the newest context. Each following child
 * is tried against the contexts before the previous match. A child that yields a null context ends
 * the sequence unmatched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Shared.Salesflow.Rule
{
    public class SequentialRule : SalesflowRule
    {
        public SequentialRule(JObject rule, IServiceInteractions serviceInteractions) :
            base(rule, serviceInteractions)
        {
        }

        private List<SalesflowRule> ChildRules
        {
            get
            {
                if (_childRules != null)
                {
                    return _childRules;
                }

                if (Rule.TryGetValue("childRules", out var value) && value.Type == JTokenType.Array)
                {
                    return _childRules = value.Values<JObject>().Reverse()
                        .Select(child => From(child.ToObject<JObject>(), ServiceInteractions)).ToList();
                }

                return _childRules = new List<SalesflowRule>(0);
            }
        }

        private List<SalesflowRule> _childRules;

        /// <summary>
        /// Example: children [A, B] and contexts C3 -&gt; C2 -&gt; C1. B matches C3, so the search
        /// moves to C2. A matches C2, so the search moves to C1, and the result is (C2, true). With
        /// no children the result is (null, false).
        /// </summary>
        public override Tuple<SalesflowContext, bool> GetMatchingContext(SalesflowContext context)
        {
            var result = new Tuple<SalesflowContext, bool>(null, false);

            foreach (var rule in ChildRules)
            {
                var (matchingContext, containsMatches) = rule.GetMatchingContext(context);
                if (matchingContext != null)
                {
                    result = new Tuple<SalesflowContext, bool>(context, true);
                    
                    if (containsMatches)
                    {
                        if (matchingContext.PreviousContext != null)
                        {
                            context = matchingContext.PreviousContext;
                        }
                        else
                        {
                            // Running out of history is acceptable only after the final child. The
                            // reference comparison works because the cached list returns the same
                            // instances.
                            if (rule != ChildRules.Last())
                            {
                                result = new Tuple<SalesflowContext, bool>(null, false);
                            }

                            break;
                        }
                    }
                    else
                    {
                        // A zero-count match returns the context it was given, so the next child
                        // is tried on that same context.
                        context = matchingContext;
                    }
                }
                else
                {
                    result = new Tuple<SalesflowContext, bool>(null, false);
                    break;
                }
            }

            return result;
        }
    }
}
