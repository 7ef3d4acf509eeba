/*
 * Drives each route of the real HttpBridge over HTTP. The constructor points the static
 * ServiceInteractions at a fresh double, reserves a free loopback port, starts the bridge on it
 * and waits for its first answer. Each test then fills the double, sends real requests through
 * HttpClient and checks both the JSON it gets back and what the double recorded. Dispose stops the
 * bridge and clears the static again, so the next test's constructor starts from nothing. GetAsync
 * and ReadAsync fail the test on any status outside 2xx, while PostAsync leaves the status for the
 * test to check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceBridge;
using Shared;
using Shared.Assistant;
using Shared.Metadata;
using Shared.Models;
using Xunit;

namespace SelreRia.Tests.Bridge
{
    /// <summary>
    /// Each test starts the real <see cref="HttpBridge"/> on a free loopback port, with
    /// <see cref="HttpBridge.ServiceInteractions"/> set to a double holding the test's data, and calls its routes
    /// over HTTP. The static ServiceInteractions is why every bridge test lives in this one class and collection.
    /// </summary>
    [Collection("HttpBridge")]
    public sealed class HttpBridgeRouteTests : IDisposable
    {
        /// <summary>
        /// Used both as the HttpClient timeout and as the retry deadline in FirstAnswer: 10
        /// seconds.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets an empty double and its
        /// own bridge.
        /// </summary>
        private readonly BridgeServicesDouble _services = new BridgeServicesDouble();
        private readonly HttpBridge _bridge;
        private readonly HttpClient _client;

        public HttpBridgeRouteTests()
        {
            // Assigned before the bridge starts; Dispose resets it to null once that test is done.
            HttpBridge.ServiceInteractions = _services;
            // Binding port 0 lets the system pick a free loopback port; the probe is stopped right
            // away so the bridge can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _bridge = new HttpBridge("http://localhost:" + port);
            _bridge.Start();
            // The trailing "/" on BaseAddress makes relative paths such as "api/user" append to it
            // instead of replacing its last segment.
            _client = new HttpClient { BaseAddress = new Uri("http://localhost:" + port + "/"), Timeout = Timeout };

            // A fresh bridge's first answer: under Mono, Web API's controller discovery meets types that can't load.
            Assert.Equal(HttpStatusCode.NotFound, FirstAnswer());
        }

        /// <summary>
        /// The client is disposed before the bridge stops, and the static is cleared only after the
        /// bridge is down.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
            _bridge.Stop();
            HttpBridge.ServiceInteractions = null;
        }

        [Fact]
        public async Task Metadata_AnswersObjectByName_AndDivisionMap()
        {
            // The route names these fields keyPrefix and custom in its JSON, as the assertions
            // below read them.
            _services.Metadata["Account"] = new MetadataObject { KeyPrefix = "001", IsCustom = false };
            _services.DivisionMap = new Dictionary<string, int> { ["EMEA"] = 1, ["APAC"] = 2 };

            var account = JObject.Parse(await GetAsync("api/metadata/Account"));
            Assert.Equal("001", (string)account["keyPrefix"]);
            Assert.False((bool)account["custom"]);

            // An object missing from the double's Metadata comes back as the JSON literal null,
            // not as an error status.
            Assert.Equal("null", await GetAsync("api/metadata/Unknown__c"));

            var divisions = JObject.Parse(await GetAsync("api/metadata/divisionMap"));
            Assert.Equal(1, (int)divisions["EMEA"]);
            Assert.Equal(2, (int)divisions["APAC"]);
            // The division map is read from DivisionMap directly, so no metadata lookup is
            // recorded for the name "divisionMap".
            Assert.DoesNotContain("metadata:divisionMap", _services.Calls);

            // The route checks for a missing map and answers an empty object.
            _services.DivisionMap = null;
            Assert.Equal("{}", await GetAsync("api/metadata/divisionMap"));
        }

        [Fact]
        public async Task Settings_AnswersLanguages_ReadsAndWritesValues()
        {
            _services.Languages = new[] { new LanguageSetting { Name = "English", Code = "en-US" }, new LanguageSetting { Name = "Deutsch", Code = "de-DE" } };
            _services.Settings["theme"] = "dark";

            var languages = JArray.Parse(await GetAsync("api/settings/languages"));
            // Languages keep their declared property names in the JSON, so the code is read from
            // "Code".
            Assert.Equal(new[] { "en-US", "de-DE" }, languages.Select(l => (string)l["Code"]));

            // A setting is answered as a JSON string, quotes included; a missing key answers the
            // literal null.
            Assert.Equal("\"dark\"", await GetAsync("api/settings/theme"));
            Assert.Equal("null", await GetAsync("api/settings/unknown"));

            // The body is a JSON string literal; the route stores it and answers 204 No Content
            // with no body.
            using (var answer = await PostAsync("api/settings/theme", "\"light\""))
            {
                Assert.Equal(HttpStatusCode.NoContent, answer.StatusCode);
            }

            Assert.Equal("light", _services.Settings["theme"]);
        }

        [Fact]
        public async Task Sources_AnswersTheSources()
        {
            _services.Sources = new[] { new Source(1, "salesforce") { InstanceUrl = "https://example.invalid" }, new Source(2, "device") };

            var sources = JArray.Parse(await GetAsync("api/sources"));

            // Sources are serialized under the names "_id", "_type" and "instance_url" rather than
            // their property names.
            Assert.Equal(new[] { 1, 2 }, sources.Select(s => (int)s["_id"]));
            Assert.Equal("salesforce", (string)sources[0]["_type"]);
            Assert.Equal("https://example.invalid", (string)sources[0]["instance_url"]);
        }

        [Fact]
        public async Task User_AnswersTheUserInfo()
        {
            _services.UserInfo = new UserInfo { UserId = "005x", Username = "ann@example.invalid", Division = "EMEA" };

            var user = JObject.Parse(await GetAsync("api/user"));

            // UserInfo keeps its declared property names in the JSON.
            Assert.Equal("005x", (string)user["UserId"]);
            Assert.Equal("ann@example.invalid", (string)user["Username"]);
            Assert.Equal("EMEA", (string)user["Division"]);
        }

        [Fact]
        public async Task Device_AnswersTheDeviceInfo()
        {
            _services.DeviceInfo = new DeviceInfo { Uuid = "uuid-1", Model = DeviceInfo.DefaultModel, Name = "desk" };

            var device = JObject.Parse(await GetAsync("api/device"));

            Assert.Equal("uuid-1", (string)device["uuid"]);
            // DeviceInfo.DefaultModel comes back as "Windows", and the answer also carries "_type"
            // set to "device".
            Assert.Equal("Windows", (string)device["model"]);
            Assert.Equal("device", (string)device["_type"]);
        }

        [Fact]
        public async Task Customizations_AnswersTheData()
        {
            _services.Data = JObject.Parse("{\"company\":{\"name\":\"Example\"},\"flags\":[1,2]}");

            var data = JObject.Parse(await GetAsync("api/customizations"));

            // The customizations document is answered unchanged; DeepEquals compares structure and
            // values.
            Assert.True(JToken.DeepEquals(_services.Data, data));
        }

        /// <summary>
        /// Six cases: the four upper-case levels the route writes, plus "WARN" and lower-case
        /// "debug", which it answers with 204 but does not write.
        /// </summary>
        [Theory]
        [InlineData("DEBUG")]
        [InlineData("TRACE")]
        [InlineData("INFO")]
        [InlineData("ERROR")]
        [InlineData("WARN")]
        [InlineData("debug")]
        public async Task Log_WritesKnownLevelsThroughTheHttpLogger_AndIgnoresOthers(string level)
        {
            // The path holds level, domain, logger name and method in that order:
            // "api/log/INFO/Sync/engine/Run" becomes a line with domain Sync, name engine, level
            // INFO and method Run, and the body's Data "hello" becomes its message.
            using (var answer = await PostAsync("api/log/" + level + "/Sync/engine/Run", "{\"Data\":\"hello\"}"))
            {
                Assert.Equal(HttpStatusCode.NoContent, answer.StatusCode);
            }

            if (level is "DEBUG" or "TRACE" or "INFO" or "ERROR")
            {
                var line = Assert.Single(_services.Log);
                Assert.Equal(("Sync", "engine", level, "hello", "Run"), (line.Domain, line.Name, line.Level, line.Data, line.Method));
                Assert.Null(line.Error);
            }
            else
            {
                // An unwritten level leaves the log empty even though the answer was 204.
                Assert.Empty(_services.Log);
            }
        }

        [Fact]
        public async Task Assistant_AnswersHistory_AsksByMessageAndIntent_AndSaves()
        {
            _services.History.Add(new MessageModel("earlier"));
            _services.Answer.Add(new MessageModel("answer"));

            // The history route serializes MessageModel with its own property names, so the text
            // is read from "ContentData".
            var history = JArray.Parse(await GetAsync("api/assistant/history"));
            Assert.Equal("earlier", (string)Assert.Single(history)["ContentData"]);

            // ReadAsync takes the response, checks its status and disposes it.
            var asked = JArray.Parse(await ReadAsync(await PostAsync("api/assistant/ask", JsonConvert.SerializeObject(new MessageModel("hello")))));
            Assert.Equal("answer", (string)Assert.Single(asked)["ContentData"]);

            // The intent name comes from the path and the body becomes its arguments object.
            var intent = JArray.Parse(await ReadAsync(await PostAsync("api/assistant/intent/greet", "{\"who\":\"ann\"}")));
            Assert.Equal("answer", (string)Assert.Single(intent)["ContentData"]);

            var saved = new MessageModel("keep me");
            using (var answer = await PostAsync("api/assistant/save", JsonConvert.SerializeObject(saved)))
            {
                Assert.Equal(HttpStatusCode.NoContent, answer.StatusCode);
            }

            // Only ask and intent are recorded; loading the history and saving a message add
            // nothing to Calls.
            Assert.Equal(new[] { "ask:hello", "intent:greet:{\"who\":\"ann\"}" }, _services.Calls);
            // The saved message is appended after the earlier one, and its Id survives the trip
            // through JSON.
            Assert.Equal(saved.Id, _services.History.Last().Id);
            Assert.Equal("keep me", _services.History.Last().ContentData);
        }

        /// <summary>
        /// Targets resolve by enum name, in any letter case ("assistant", "default"), or by number
        /// ("4" gives Opportunities).
        /// </summary>
        [Theory]
        [InlineData("Contacts", "{\"id\":\"003x\"}", AppNavigateEventData.NavigationTarget.Contacts)]
        [InlineData("4", "{\"id\":\"003x\"}", AppNavigateEventData.NavigationTarget.Opportunities)]
        [InlineData("assistant", null, AppNavigateEventData.NavigationTarget.Assistant)]
        [InlineData("default", null, AppNavigateEventData.NavigationTarget.Default)]
        public async Task ExtNavigate_RaisesNavigateEventWithTheBody(string target, string json, AppNavigateEventData.NavigationTarget expected)
        {
            // A null json posts what App.OnStartup's second instance posts: an empty text/plain body.
            var body = json == null ? new StringContent(string.Empty) : new StringContent(json, Encoding.UTF8, "application/json");
            using (var answer = await _client.PostAsync("api/ext/navigate/" + target, body))
            {
                Assert.Equal(HttpStatusCode.NoContent, answer.StatusCode);
            }

            // Exactly one event must be raised, and it must be a navigate event.
            var navigate = Assert.IsType<AppNavigateEventData>(Assert.Single(_services.Events));
            Assert.Equal(AppEvent.Navigate, navigate.Event);
            Assert.Equal(expected, navigate.NavigateTo);
            if (json == null)
            {
                // With an empty body the event carries no data rather than an empty object.
                Assert.Null(navigate.Data);
            }
            else
            {
                Assert.Equal("003x", (string)Assert.IsType<JObject>(navigate.Data)["id"]);
            }
        }

        [Fact]
        public async Task ExtNavigate_UnknownTarget_IsABadRequestAndRaisesNothing()
        {
            // An unknown target answers 400 Bad Request, and no event reaches the double.
            using (var answer = await PostAsync("api/ext/navigate/Nowhere", "{}"))
            {
                Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
            }

            Assert.Empty(_services.Events);
        }

        [Fact]
        public async Task ExtAuth_RaisesAuthCallbackWithTheBody()
        {
            using (var answer = await PostAsync("api/ext/auth", "{\"code\":\"abc\",\"state\":\"s1\"}"))
            {
                Assert.Equal(HttpStatusCode.NoContent, answer.StatusCode);
            }

            // The posted JSON object becomes the event's Data, so its code and state fields can be
            // read back from it.
            var auth = Assert.IsType<AppAuthCallbackEventData>(Assert.Single(_services.Events));
            Assert.Equal(AppEvent.AuthCallback, auth.Event);
            Assert.Equal("abc", (string)auth.Data["code"]);
            Assert.Equal("s1", (string)auth.Data["state"]);
        }

        [Fact]
        public async Task ExtLogout_LogsOut()
        {
            // An empty body is enough; the route's only effect is one call to Logout.
            using (var answer = await PostAsync("api/ext/logout", ""))
            {
                Assert.Equal(HttpStatusCode.NoContent, answer.StatusCode);
            }

            Assert.Equal(new[] { "logout" }, _services.Calls);
        }

        [Fact]
        public async Task Install_LogsTheSquirrelRequest()
        {
            using (var answer = await PostAsync("api/install", "{\"action\":1,\"version\":\"1.2.3\"}"))
            {
                Assert.Equal(HttpStatusCode.NoContent, answer.StatusCode);
            }

            // The route writes a single INFO line with a fixed domain and logger name.
            var line = Assert.Single(_services.Log);
            Assert.Equal(("Squirrel", "installer", "INFO"), (line.Domain, line.Name, line.Level));
            Assert.StartsWith("Squirrel http request [", line.Data);
            // The body is logged as indented JSON, hence the space after the colon.
            Assert.Contains("\"version\": \"1.2.3\"", line.Data);
        }

        [Fact]
        public void Start_OnAPortAlreadyServed_Throws()
        {
            // GetLeftPart(UriPartial.Authority) gives the scheme, host and port of the running
            // bridge, so the second bridge targets the same port.
            var second = new HttpBridge(_client.BaseAddress.GetLeftPart(UriPartial.Authority));

            // ThrowsAny also accepts types derived from HttpListenerException.
            Assert.ThrowsAny<HttpListenerException>(() => second.Start());
        }

        private async Task<string> GetAsync(string path)
        {
            using (var answer = await _client.GetAsync(path))
            {
                // The body is read for the failure message before the assertion runs, so it is
                // read once here and again for the return value.
                Assert.True(answer.IsSuccessStatusCode, "GET " + path + " answered " + (int)answer.StatusCode + ": " + await answer.Content.ReadAsStringAsync());
                return await answer.Content.ReadAsStringAsync();
            }
        }

        private Task<HttpResponseMessage> PostAsync(string path, string json)
        {
            // The caller owns the returned response and must dispose it.
            return _client.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json"));
        }

        private static async Task<string> ReadAsync(HttpResponseMessage answer)
        {
            // Disposes the response even when the status assertion fails.
            using (answer)
            {
                Assert.True(answer.IsSuccessStatusCode, answer.RequestMessage.RequestUri + " answered " + (int)answer.StatusCode);
                return await answer.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// HttpBridge.Start returns before its listener is up: asks an unknown path until an answer comes.
        /// </summary>
        private HttpStatusCode FirstAnswer()
        {
            // The deadline bounds how long the constructor waits for the bridge's listener.
            var deadline = DateTime.UtcNow + Timeout;
            while (true)
            {
                try
                {
                    using (var answer = _client.GetAsync("api/bridge-probe").GetAwaiter().GetResult())
                    {
                        return answer.StatusCode;
                    }
                }
                catch (HttpRequestException) when (DateTime.UtcNow < deadline)
                {
                    // Waits 50 ms between tries.
                    Thread.Sleep(50);
                }
            }
        }
    }
}
