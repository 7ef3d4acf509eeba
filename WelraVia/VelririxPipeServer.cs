using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WelraVia.Objects;

namespace WelraVia
{
    /// <summary>
    /// The Outlook add-in's channel into the program: a named pipe, named after the add-in's client id, on which the
    /// add-in writes one <see cref="Request"/> per line of JSON and reads one <see cref="Response"/> per line back.
    /// </summary>
    public class VelririxPipeServer
    {
        private readonly string _pipeName;
        private readonly object _lock = new object();
        private readonly List<NamedPipeServerStream> _pipes = new List<NamedPipeServerStream>();
        private volatile bool _stopped;

        /// <summary>
        /// A server for the add-in <paramref name="clientId"/>.
        /// </summary>
        public VelririxPipeServer(string clientId)
        {
            _pipeName = clientId;
        }

        /// <summary>
        /// An appointment sent to the CRM (<see cref="EventAction.SendToCRM"/>): the request type, the appointment and
        /// its CRM action id.
        /// </summary>
        public event Func<RequestType, OutlookEvent, string, Response> OnEventReceive;

        /// <summary>
        /// An exception the add-in caught (<see cref="EventAction.LogException"/>): the event action and the exception.
        /// </summary>
        public event Func<string, OutlookExceptionData, Response> OnExceptionReceive;

        /// <summary>
        /// The label of the add-in's send button (<see cref="RequestType.SendButtonLabel"/>), in the response's Data.
        /// </summary>
        public event Func<Response> GetSendButtonLabel;

        /// <summary>
        /// Accepts the add-in's connections until <see cref="Stop"/>, each served on its own.
        /// </summary>
        public async Task StartAsync()
        {
            while (!_stopped)
            {
                // Each instance serves one client. MaxAllowedServerInstances lets several add-in
                // connections be open at once. Asynchronous lets disposing the pipe end the wait
                // below.
                var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                // _stopped is checked again under the lock, so a Stop between the loop test and
                // the Add cannot leave this pipe open and out of the list.
                lock (_lock)
                {
                    if (_stopped)
                    {
                        pipe.Dispose();
                        return;
                    }

                    _pipes.Add(pipe);
                }

                try
                {
                    // Stop disposes the waiting pipe, which ends the wait with an exception. Only
                    // then is the exception swallowed; other failures leave StartAsync.
                    await pipe.WaitForConnectionAsync();
                }
                catch (Exception) when (_stopped)
                {
                    return;
                }

                // Not awaited, so the next connection is accepted while this one is served.
                _ = Task.Run(() => ServeAsync(pipe));
            }
        }

        /// <summary>
        /// Stops accepting connections and closes the open ones.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                // Set under the same lock that StartAsync checks before adding a pipe.
                _stopped = true;
                foreach (var pipe in _pipes)
                {
                    pipe.Dispose();
                }

                _pipes.Clear();
            }
        }

        private async Task ServeAsync(NamedPipeServerStream pipe)
        {
            try
            {
                var reader = new StreamReader(pipe);
                // Without AutoFlush a response would sit in the buffer while the add-in waits for
                // its line.
                var writer = new StreamWriter(pipe) { AutoFlush = true };
                string line;
                // Null means the add-in closed its end. Each request line gets exactly one
                // response line, in order.
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    await writer.WriteLineAsync(JsonConvert.SerializeObject(Handle(line)));
                }
            }
            catch (Exception) when (_stopped || !pipe.IsConnected)
            {
                // closed by Stop or by the add-in
            }
            finally
            {
                lock (_lock)
                {
                    _pipes.Remove(pipe);
                }

                pipe.Dispose();
            }
        }

        private Response Handle(string line)
        {
            try
            {
                var request = JsonConvert.DeserializeObject<Request>(line);
                // An empty line deserializes to null and, like a "null" line, falls to the default
                // case.
                switch (request?.EventAction)
                {
                    // A SendToCRM or LogException request without Data falls to the default case.
                    // The request type is passed on unchecked.
                    case EventAction.SendToCRM when request.Data != null:
                        return Answer(OnEventReceive?.Invoke(request.RequestType, request.Data.ToObject<OutlookEvent>(), request.ActionId));
                    case EventAction.LogException when request.Data != null:
                        return Answer(OnExceptionReceive?.Invoke(request.EventAction, request.Data.ToObject<OutlookExceptionData>()));
                    // A send-button-label request must carry no event action.
                    case null when request?.RequestType == RequestType.SendButtonLabel:
                        return Answer(GetSendButtonLabel?.Invoke());
                    default:
                        return Error(ErrorCode.InvalidRequestProtocol, "Not a request that the program handles");
                }
            }
            catch (JsonException)
            {
                // JsonException also covers enum strings the converters don't know and Data that
                // won't convert.
                return Error(ErrorCode.InvalidRequestProtocol, "The request is not valid JSON");
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the event handlers end up here as InternalError with their
                // message.
                return Error(ErrorCode.InternalError, ex.Message);
            }
        }

        private static Response Answer(Response response)
        {
            // Null comes both from an event with no subscriber and from a handler that returns
            // null. With several subscribers, only the last one's response is sent.
            return response ?? Error(ErrorCode.ServiceNotInWorkingState, "Nothing handles the request yet");
        }

        private static Response Error(ErrorCode errorCode, string message)
        {
            return new Response { Status = ResponseStatus.Error, ErrorCode = errorCode, Message = message };
        }
    }
}
