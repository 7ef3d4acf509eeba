/*
 * Sends chat messages and intent commands for this device to the assistant endpoint and parses the
 * JSON reply into a ChatResponse. Both GetAssistance overloads serialize a request that carries
 * the device id. They post it through WrapCall to the same path on the Assistant client, then read
 * the whole body as a string before deserializing it. The nested request classes fix the JSON
 * property names the endpoint receives.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Assistant;
using SelreRia.Utilities;

namespace SelreRia.Models
{
    public class AssistantServer : VelririxServer
    {
        /// <summary>
        /// Sent as deviceId in every request made by this instance.
        /// </summary>
        private readonly string _deviceId;

        public AssistantServer(string deviceId)
        {
            _deviceId = deviceId;
        }

        public async Task<ChatResponse> GetAssistance(string message)
        {
            var chatRequest = new ChatRequest(_deviceId, message);
            var reqData = JsonConvert.SerializeObject(chatRequest);

            // The StringContent is built inside the lambda, so each time WrapCall invokes it, a
            // fresh request body is posted.
            var resp = await WrapCall(async () => await GetClient(WebFactory.Target.Assistant).PostAsync("/velririx_ai/api/tactbot/messages", new StringContent(reqData, Encoding.UTF8, "application/json") ));

            var result = await resp.Content.ReadAsStringAsync();  

            // A body of literal null deserializes to a null ChatResponse.
            return JsonConvert.DeserializeObject<ChatResponse>(result);
        }


        /// <summary>
        /// Sends a named intent with structured arguments instead of free text, and parses the
        /// reply the same way as a plain message.
        /// </summary>
        public async Task<ChatResponse> GetAssistance(string intent, JObject args)
        {
            var cmdRequest = new CmdRequest(_deviceId, intent, args);
            var reqData = JsonConvert.SerializeObject(cmdRequest);

            var resp = await WrapCall(async () => await GetClient(WebFactory.Target.Assistant).PostAsync("/velririx_ai/api/tactbot/messages", new StringContent(reqData, Encoding.UTF8, "application/json")));

            var result = await resp.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<ChatResponse>(result);
        } 

        public class ChatRequest
        {
            public ChatRequest(string deviceId, string message)
            {
                DeviceId = deviceId;
                Message = message;
            }

            [JsonProperty("deviceId")] 
            public string DeviceId { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }
        }

        /// <summary>
        /// Adds deviceId to the fields from AssistantCommand. Intent and Args are assigned here but
        /// belong to that base class.
        /// </summary>
        public class CmdRequest : AssistantCommand
        {
            public CmdRequest(string deviceId, string intent, JObject args)
            {
                DeviceId = deviceId;
                Intent = intent;
                Args = args;
            }


            [JsonProperty("deviceId")]
            public string DeviceId { get; set; }
        }
    }
}
