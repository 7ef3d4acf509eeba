/*
 * Serves GET api/customizations/ with the JSON object from
 * HttpBridge.ServiceInteractions.CustomizationsProvider, unchanged.
 */
using Newtonsoft.Json.Linq;

using System.Web.Http;

namespace ServiceBridge
{
	public class CustomizationsController : ApiController
	{
		[RouteAttribute("api/customizations/")]
		[HttpGetAttribute]
		public JObject Get()
		{
			return HttpBridge.ServiceInteractions.CustomizationsProvider.Data;
		}
	}
}
