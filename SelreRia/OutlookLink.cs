/*
 * Accepts requests from an Outlook add-in through a pipe server and answers each one synchronously
 * with a Response, handing accepted events to an OutlookHandler on the application dispatcher. An
 * event-bus subscription keeps a readiness flag that is combined with the state manager's current
 * state, and requests are refused while either says content is not ready. The constructor wires
 * the subscription and all pipe handlers, Start launches the server in the background, and Stop
 * disposes the subscription and stops the server.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using Shared;
using WelraVia;
using WelraVia.Objects;
using SelreRia.Integrations;
using SelreRia.Models;
using SelreRia.Utilities;

namespace SelreRia
{
    public class OutlookLink
    {
        private const string ClientId = "af86f26a69ed4e1585f404ea1211b4d5";

        private readonly Logger _logger;

        private VelririxPipeServer _velririxPipeServer;
        private OutlookHandler _outlookHandler;

        /// <summary>
        /// Both checks must agree: the bus flag is set only by ContentReady and cleared by the
        /// listed events, so a request is served only after ContentReady arrives and while the
        /// state manager still reports ContentReady.
        /// </summary>
        private bool IsClientAvailable =>
            _isApplicationReady &&
            ServiceContext.Instance.StateManager.CurrentState == StateManager.State.ContentReady;

        private IDisposable _appEvent;
        private bool _isApplicationReady;

        public OutlookLink()
        {
            _logger = Logger.Create<OutlookLink>(this);
            _logger.Info("Creating outlook link");
            Init();
        }

        private void Init()
        {
            _appEvent = ServiceContext.Instance.EventBus.Subscribe(Observer.Create<AppEventData>(e =>
            {
                // Null event data and events not listed match no case, so the flag keeps its
                // previous value.
                switch (e?.Event)
                {
                    case AppEvent.Startup:
                    case AppEvent.Shutdown:
                    case AppEvent.ProfileSaveRequest:
                    case AppEvent.SendWindowClosed:
                    case AppEvent.OnBoard:
                    case AppEvent.Ready:
                        _isApplicationReady = false;
                        break;
                    case AppEvent.ContentReady:
                        _isApplicationReady = true;
                        break;
                }
            }));

            _outlookHandler = new OutlookHandler();

            _velririxPipeServer = new VelririxPipeServer(ClientId);
            _velririxPipeServer.OnEventReceive += (requestType, eventData, actionId) =>
            {
                // A request arriving while not ready is dropped rather than queued, and the main
                // window is shown so the user sees why.
                if (!IsClientAvailable)
                {
                    ServiceContext.Instance.ShowMainWindow();

                    return new Response
                    {
                        Status = ResponseStatus.Error,
                        ErrorCode = ErrorCode.ServiceNotInWorkingState,
                        Message = "Can't process the request now, please try later"
                    };
                }

                switch (requestType)
                {
                    case RequestType.Event:

                        // InvokeAsync queues the call without waiting, so the Success response
                        // goes back before the handler has run.
                        ServiceContext.Instance.Dispatcher.InvokeAsync(() => { _outlookHandler.OnOutlookEventReceivedAsync(actionId, eventData); });
                        return new Response()
                            { Status = ResponseStatus.Success, ErrorCode = ErrorCode.Ok, Message = "Message received" };

                    // Only RequestType.Event is accepted here; any other type gets
                    // InvalidRequestProtocol with its name in the message.
                    default:
                        return new Response()
                        {
                            Status = ResponseStatus.Error,
                            ErrorCode = ErrorCode.InvalidRequestProtocol,
                            Message = $"{requestType} is not supported for Event"
                        };
                }
            };

            _velririxPipeServer.OnExceptionReceive += (eventAction, exData) =>
            {
                // Each reported exception is tracked regardless of readiness and is acknowledged
                // with Success even when the client is unavailable.
                Crashes.TrackError(new OutlookException(exData));
                if (!IsClientAvailable)
                {
                    ServiceContext.Instance.ShowMainWindow();
                }

                return new Response()
                    { Status = ResponseStatus.Success, ErrorCode = ErrorCode.Ok, Message = "Message received" };
            };

            _velririxPipeServer.GetSendButtonLabel += () =>
            {
                var customizations = ServiceContext.Instance.User.Customizations;

                // Customizations can still be null before the user's data arrives, which yields
                // ResourceNotYetAvailable instead of a label.
                if (customizations == null)
                {
                    return new Response { Status = ResponseStatus.Error, ErrorCode = ErrorCode.ResourceNotYetAvailable, Message = "Customizations not yet received" };
                }

                // A null label becomes an empty string, so a Success response always carries a
                // string under "Data".
                var buttonLabel = customizations.GetOutlookAddinSendButtonLabel() ?? string.Empty;

                return new Response { Status = ResponseStatus.Success, ErrorCode = ErrorCode.Ok, Message = "Customizations received", Data = new JObject { ["Data"] = buttonLabel } };
            };
        }

        public void Stop()
        {
            // Errors are logged and tracked, not rethrown; if disposing the subscription throws,
            // the server's Stop is skipped.
            try
            {
                _appEvent?.Dispose();
                _velririxPipeServer?.Stop();
            }
            catch (Exception e)
            {
                _logger.Info($"Error in stopping {e.Message}");
                Crashes.TrackError(e);
            }
        }

        public void Start()
        {
            // Start returns immediately without waiting for the server to start, and exceptions
            // from StartAsync are not observed here.
            Task.Run(async () => { await _velririxPipeServer.StartAsync(); });
        }
    }
}
