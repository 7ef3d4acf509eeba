/*
 * Serves GET api/device with the DeviceInfo currently held by the shared device info provider.
 */
using Shared.Models;

using System.Web.Http;

namespace ServiceBridge
{
	public class DeviceInfoController : ApiController
	{
		[RouteAttribute("api/device")]
		[HttpGetAttribute]
		public DeviceInfo Get()
		{
			return HttpBridge.ServiceInteractions.DeviceInfoProvider.DeviceInfo;
		}
	}
}
