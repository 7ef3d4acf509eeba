/*
 * Fallback action for JSON whose type isn't recognised. Both validation and evaluation always
 * return false, so it never matches.
 */
using Newtonsoft.Json.Linq;
using Shared.Salesflow.Rule;

namespace Shared.Salesflow.Action
{
	public class UnknownAction : SalesflowAction
	{
		public UnknownAction(JObject actionJson) : base(actionJson)
		{
		}

		public override bool IsValid(IServiceInteractions serviceInteractions)
		{
			return false;
		}

		public override bool Evaluate(SalesflowContext context, IServiceInteractions serviceInteractions)
		{
			return false;
		}
	}
}
