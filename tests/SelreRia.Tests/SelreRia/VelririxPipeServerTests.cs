/*
 * Starts a VelririxPipeServer on a pipe name unique to each test, subscribes the handler under
 * test, and talks to the server as the add-in would. It connects a NamedPipeClientStream, writes
 * one JSON request line and reads one JSON response line. The server sends Event requests to
 * OnEventReceive or OnExceptionReceive by EventAction, sends SendButtonLabel requests to
 * GetSendButtonLabel, and writes back the Response the handler returns. Each test subscribes
 * before calling StartAsync, and Dispose stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelraVia;
using WelraVia.Objects;
using Xunit;

namespace SelreRia.Tests.SelreRia
{
    /// <summary>
    /// The Outlook pipe protocol: what the add-in writes on the pipe reaches the program's handlers, and their
    /// responses come back to the add-in.
    /// </summary>
    public class VelririxPipeServerTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID keeps pipe names apart, so a server from another test never takes this
        /// test's connection.
        /// </summary>
        private readonly string _clientId = "velririx-test-" + Guid.NewGuid().ToString("N");
        private readonly VelririxPipeServer _server;

        public VelririxPipeServerTests()
        {
            _server = new VelririxPipeServer(_clientId);
        }

        public void Dispose()
        {
            _server.Stop();
        }

        [Fact]
        public async Task SendToCrmEventReachesOnEventReceiveAndItsResponseComesBack()
        {
            // Seeded with a different request type, so the later check proves the handler really
            // ran with Event.
            RequestType receivedType = RequestType.SendButtonLabel;
            OutlookEvent received = null;
            string receivedActionId = null;
            _server.OnEventReceive += (requestType, outlookEvent, actionId) =>
            {
                receivedType = requestType;
                received = outlookEvent;
                receivedActionId = actionId;
                // The server writes this Response back; its Message is compared after the round
                // trip.
                return new Response { Status = ResponseStatus.Success, ErrorCode = ErrorCode.Ok, Message = "Message received" };
            };
            // Not awaited: the task keeps serving in the background while the test connects, and
            // Dispose stops it.
            _ = _server.StartAsync();

            // Times are in milliseconds, so End is 3600000 ms, one hour, after Start.
            var outlookEvent = new OutlookEvent
            {
                Subject = "Quarterly review",
                StartDateTime = 1700000000000,
                EndDateTime = 1700003600000,
                LocalInvitees = new List<LocalInvitee>
                {
                    new LocalInvitee { Email = "organizer@example.com", IsOrganizer = true }
                }
            };
            // The event travels inside Data as a JObject and must turn back into an OutlookEvent
            // for the handler.
            var response = await SendAsync(new Request
            {
                RequestType = RequestType.Event,
                EventAction = EventAction.SendToCRM,
                ActionId = "00U000000000001",
                Data = JObject.FromObject(outlookEvent)
            });

            Assert.Equal(ResponseStatus.Success, response.Status);
            Assert.Equal("Message received", response.Message);
            Assert.Equal(RequestType.Event, receivedType);
            Assert.Equal("00U000000000001", receivedActionId);
            Assert.Equal("Quarterly review", received.Subject);
            Assert.Equal(1700003600000, received.EndDateTime);
            Assert.True(received.LocalInvitees[0].IsOrganizer);
        }

        [Fact]
        public async Task ExceptionReportReachesOnExceptionReceive()
        {
            OutlookExceptionData received = null;
            _server.OnExceptionReceive += (eventAction, exData) =>
            {
                received = exData;
                return new Response { Status = ResponseStatus.Success, ErrorCode = ErrorCode.Ok };
            };
            _ = _server.StartAsync();

            // LogException goes to OnExceptionReceive rather than OnEventReceive, with Data read
            // as OutlookExceptionData.
            var response = await SendAsync(new Request
            {
                RequestType = RequestType.Event,
                EventAction = EventAction.LogException,
                Data = JObject.FromObject(new OutlookExceptionData { ExType = "NullReferenceException", Message = "boom", HResult = -2147467261 })
            });

            Assert.Equal(ResponseStatus.Success, response.Status);
            Assert.Equal("boom", received.Message);
            Assert.Equal(-2147467261, received.HResult);
        }

        [Fact]
        public async Task SendButtonLabelComesBackInDataOnEachConnection()
        {
            _server.GetSendButtonLabel += () => new Response
            {
                Status = ResponseStatus.Success,
                ErrorCode = ErrorCode.Ok,
                Data = new JObject { ["Data"] = "Send to Velririx" }
            };
            _ = _server.StartAsync();

            // Two requests on separate connections check that the server goes back to accepting
            // after it answers the first.
            var first = await SendAsync(new Request { RequestType = RequestType.SendButtonLabel });
            var second = await SendAsync(new Request { RequestType = RequestType.SendButtonLabel });

            Assert.Equal("Send to Velririx", (string)first.Data["Data"]);
            Assert.Equal("Send to Velririx", (string)second.Data["Data"]);
        }

        /// <summary>
        /// Three cases: a line that is not JSON, an Event without Data, and an unknown EventAction.
        /// Each must get InvalidRequestProtocol and never reach the handler.
        /// </summary>
        [Theory]
        [InlineData("not json")]
        [InlineData("{\"RequestType\":\"Event\",\"EventAction\":\"SendToCRM\"}")]
        [InlineData("{\"RequestType\":\"Event\",\"EventAction\":\"Unknown\",\"Data\":{}}")]
        public async Task RequestThatIsNotOneOfTheProtocolIsRefused(string line)
        {
            var handled = false;
            _server.OnEventReceive += (requestType, outlookEvent, actionId) =>
            {
                handled = true;
                return new Response { Status = ResponseStatus.Success, ErrorCode = ErrorCode.Ok };
            };
            _ = _server.StartAsync();

            // The raw line is sent as it stands, bypassing Request serialization, so malformed
            // input reaches the server.
            var response = JsonConvert.DeserializeObject<Response>(await ExchangeAsync(line));

            Assert.Equal(ResponseStatus.Error, response.Status);
            Assert.Equal(ErrorCode.InvalidRequestProtocol, response.ErrorCode);
            Assert.False(handled);
        }

        private async Task<Response> SendAsync(Request request)
        {
            return JsonConvert.DeserializeObject<Response>(await ExchangeAsync(JsonConvert.SerializeObject(request)));
        }

        private async Task<string> ExchangeAsync(string line)
        {
            // Connects to the pipe named by _clientId on the local machine, waiting up to 10 s for
            // the server.
            using (var client = new NamedPipeClientStream(".", _clientId, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                await client.ConnectAsync(10000);
                // AutoFlush sends the line at once; without it the request would sit in the
                // writer's buffer and the server would never answer.
                var writer = new StreamWriter(client) { AutoFlush = true };
                var reader = new StreamReader(client);
                // The protocol is one line each way: the request line, then one response line.
                await writer.WriteLineAsync(line);
                var read = reader.ReadLineAsync();
                // WhenAny against a 10 s delay bounds the wait, so a missing response line fails
                // the assertion instead of hanging the run.
                Assert.Same(read, await Task.WhenAny(read, Task.Delay(10000)));
                return await read;
            }
        }
    }
}
