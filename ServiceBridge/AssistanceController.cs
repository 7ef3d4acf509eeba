/*
 * Exposes the assistant over HTTP. Each action hands its input to
 * HttpBridge.ServiceInteractions.AssistanceProvider and returns that provider's result unchanged.
 */
using Newtonsoft.Json.Linq;

using Shared.Assistant;

using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

namespace ServiceBridge
{
	
	public class AssistanceController : ApiController
	{
		
		[RouteAttribute("api/assistant/history")]
		[HttpGetAttribute]
		public async Task<List<MessageModel>> GetHistory()
		{
			return await HttpBridge.ServiceInteractions.AssistanceProvider.LoadMessagesAsync();
		}

		[RouteAttribute("api/assistant/ask")]
		[HttpPostAttribute]
		public async Task<List<MessageModel>> Ask([FromBodyAttribute] MessageModel msg)
		{
			return await HttpBridge.ServiceInteractions.AssistanceProvider.GetAssistanceAsync(msg);
		}

		/// <summary>
		/// This overload shares the name Ask with the action above, and Web API tells the two apart
		/// by route. Here the intent comes from the URL segment and the body is passed on as raw
		/// JSON rather than bound to a MessageModel.
		/// </summary>
		[HttpPostAttribute]
		[RouteAttribute("api/assistant/intent/{intent}")]
		public async Task<List<MessageModel>> Ask(string intent, [FromBodyAttribute] JObject args)
		{
			return await HttpBridge.ServiceInteractions.AssistanceProvider.GetAssistanceAsync(intent, args);
		}

		[RouteAttribute("api/assistant/save")]
		[HttpPostAttribute]
		public async Task Save([FromBodyAttribute] MessageModel msg)
		{
			await HttpBridge.ServiceInteractions.AssistanceProvider.SaveMessageAsync(msg);
		}
	}
}
