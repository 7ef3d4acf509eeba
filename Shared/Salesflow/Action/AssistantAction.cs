/*
 * An action is valid only when the base checks pass and its formula values include one keyed
 * exactly "intent".
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Shared.Salesflow.Action
{
    public class AssistantAction : SalesflowAction
    {
        public AssistantAction(JObject actionJson) : base(actionJson)
        {
        }
        
        public override bool IsValid(IServiceInteractions serviceInteractions)
        {
            return base.IsValid(serviceInteractions) && FormulaValues.Any(value => value.Key == "intent");
        }
    }
}
