/*
 * Turns external HTTP posts into in-app actions. Navigation requests and auth callbacks are
 * wrapped in event data and raised through AppEvents, and logout goes straight to the service
 * interactions. The navigate target is bound from its URL segment to the NavigationTarget enum.
 */
using Newtonsoft.Json.Linq;

using Shared;

using System.Web.Http;

namespace ServiceBridge
{
	public class ExternalController : ApiController
	{
		[RouteAttribute("api/ext/navigate/{target}")]
		[HttpPostAttribute]
		public void Post(AppNavigateEventData.NavigationTarget target, [FromBodyAttribute] JObject data)
		{
			HttpBridge.ServiceInteractions.AppEvents.NotifyEvent(new AppNavigateEventData(target, data));
		}

		[HttpPostAttribute]
		[RouteAttribute("api/ext/auth")]
		public void Post([FromBody] JObject data)
		{
			HttpBridge.ServiceInteractions.AppEvents.NotifyEvent(new AppAuthCallbackEventData(data));
		}

		[RouteAttribute("api/ext/logout")]
		[HttpPostAttribute]
		public void Logout()
		{
			HttpBridge.ServiceInteractions.Logout();
		}
	}
}
