/*
 * Keeps one websocket to the message bus, tracks its connection state and uptime, sends JSON
 * client messages over it and turns incoming server messages into typed .NET events. ConnectAsync
 * and DisconnectAsync move the state to Connecting or Disconnecting under stateLock, start the
 * socket operation and return a task that waits on the socket's Opened, Error and Closed events
 * until the configured timeout. The permanent handlers OnOpened and OnClosed set the final
 * Connected or Disconnected state and add to the uptime totals. The socket is built on first
 * connect, with auth, client ID and user-agent headers, and is reused for later connects. Every
 * send requires the Connected state, and OnMessageReceived dispatches each received message by its
 * deserialized type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using NLog;

using Sync.Common.Contracts;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.Common.Dto;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.Common.Dto.MessageBus;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Desktop.Core.Common.Time;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus.Impl
{
    public class MessageBusClient : IMessageBusClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Limit on how many times ConnectAsync discards and rebuilds a socket whose open fails
        /// with a "socket is connected" message; CanRecreateWebSocket reports whether the count is
        /// still below it.
        /// </summary>
        private const int MaxInconsistencySocketRecreation = 5;

        private readonly IAuthTokenManager authTokenManager;
        private readonly IServiceClientConfigurationManager configurationManager;
        private readonly ITimeService timeService;
        private readonly IWebSocketFactory webSocketFactory;

        /// <summary>
        /// lockObject guards incosistentSocketFixedCount and the socket teardown in ConnectAsync's
        /// recovery path; IsUsingProxy, SetProxyOverride and Dispose read websocket without taking
        /// it.
        /// </summary>
        private readonly object lockObject = new object();
        private IWebSocket websocket;

        /// <summary>
        /// stateLock guards state together with connectionTime and aliveTimeSpan, so an uptime read
        /// always matches the state it was computed for.
        /// </summary>
        private readonly object stateLock = new object();
        private MessageBusClientState state;

        /// <summary>
        /// Handed to the socket factory when the socket is built; SetProxyOverride refuses changes
        /// once a socket exists.
        /// </summary>
        private IWebProxy proxyOverride;

        /// <summary>
        /// connectionTime is when the current session opened; aliveTimeSpan sums the finished
        /// sessions and grows only in OnClosed.
        /// </summary>
        private TimeSpan connectionTime;
        private TimeSpan aliveTimeSpan;
        /// <summary>
        /// Counts recreations done by ConnectAsync; this class never resets it.
        /// </summary>
        private int incosistentSocketFixedCount;

        public MessageBusClient(IAuthTokenManager authTokenManager, IServiceClientConfigurationManager configurationManager, ITimeService timeService, IWebSocketFactory webSocketFactory)
        {
            Guard.NotNull(authTokenManager, "authTokenManager");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(webSocketFactory, "webSocketFactory");

            this.authTokenManager = authTokenManager;
            this.configurationManager = configurationManager;
            this.timeService = timeService;
            this.webSocketFactory = webSocketFactory;

            aliveTimeSpan = TimeSpan.Zero;
        }

        public event EventHandler<FileSpaceEventArgs> FileSpaceEventReceived;
        public event EventHandler<ClientCommandEventArgs> ClientCommandReceived;
        public event EventHandler<ClientFileStatusEventArgs> ClientFileStatusEventReceived;
        public event EventHandler<OrganizationEventArgs> OrganizationEventRecieved;
        public event EventHandler<PolicyEventArgs> PolicyEventRecieved;
        public event EventHandler Connected;
        public event EventHandler<MessageBusDisconnectedEventArgs> Disconnected;

        public MessageBusClientState State
        {
            get 
            { 
                // Socket callbacks change state on other threads, so reads take the same lock as
                // the writes.
                lock (stateLock)
                {
                    return state;
                }
            }
        }

        public TimeSpan TotalConnectionUpTime
        {
            get
            {
                lock (stateLock)
                {
                    // Adds the running session to the finished ones, e.g. aliveTimeSpan 600 s,
                    // connectionTime 1000 s, now 1300 s gives 900 s; in any other state only the
                    // finished total (600 s) is returned.
                    if (state == MessageBusClientState.Connected)
                    {
                        return aliveTimeSpan + timeService.GetCurrentTime() - connectionTime;
                    }
                    return aliveTimeSpan;
                }
            }
        }

        public bool IsUsingProxy
        {
            get
            {
                // False before the first connect, because the socket, and so its proxy, does not
                // exist yet.
                return websocket != null && websocket.Proxy != null;
            }
        }

        public bool CanRecreateWebSocket
        {
            get
            {
                lock (lockObject)
                {
                    return incosistentSocketFixedCount < MaxInconsistencySocketRecreation;
                }
            }
        }

        /// <summary>
        /// Must be called before the first ConnectAsync, because the socket is created once and
        /// keeps the proxy it was built with.
        /// </summary>
        public void SetProxyOverride(IWebProxy proxy)
        {
            if (websocket != null)
            {
                throw new InvalidOperationException("Already initialized, cannot change proxy settings");
            }
            proxyOverride = proxy;
        }

        public Task ConnectAsync()
        {
            // The Disconnected to Connecting step is atomic, so a second concurrent call throws
            // instead of opening twice; Connected is set later by OnOpened, not here.
            lock (stateLock)
            {
                if (state != MessageBusClientState.Disconnected)
                {
                    throw new InvalidOperationException("Cannot connect, because current state is: " + state);
                }
                state = MessageBusClientState.Connecting;
            }

            Task waiter = null;

            try
            {
                EnsureWebSocketConfigured();
                Logger.Debug("Trying to open websocket connection to uri {0}", 
                    configurationManager.MessageBusConfiguration.BaseUri);

                // The waiter attaches its handlers before Open is called, so an Opened or Error
                // event raised at once is not missed.
                waiter = GetWebSocketStateChangedTask();

                websocket.Open();

                return waiter;
            }
            catch (Exception ex)
            {
                // When the socket reports it is already connected, it is closed, unhooked and
                // discarded so that the next ConnectAsync builds a new one through
                // EnsureWebSocketConfigured; the original exception is still rethrown below.
                if (ex.Message.Contains("socket is connected"))
                {
                    try
                    {
                        Logger.Debug("Trying to close websocket that got into inconsistent state");

                        websocket.Close();
                        lock (lockObject)
                        {
                            if (incosistentSocketFixedCount <= MaxInconsistencySocketRecreation) {
                                websocket.Opened -= OnOpened;
                                websocket.Error -= OnError;
                                websocket.Closed -= OnClosed;
                                websocket.Dispose();
                                websocket = null;
                                incosistentSocketFixedCount++;
                                Logger.Debug("Websocket recreated to fix state {0} attempts taken from {1}", incosistentSocketFixedCount, MaxInconsistencySocketRecreation);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception, "Cannot close websocket that is in inconsistent state");
                    }
                }

                // If Open threw after the waiter started, its eventual fault is observed and
                // logged instead of being left unobserved.
                IgnoreWaiterTaskResult(waiter);

                // Going back to Disconnected lets the caller retry ConnectAsync.
                lock (stateLock)
                {
                    state = MessageBusClientState.Disconnected;
                }

                throw;
            }
        }

        /// <summary>
        /// Allowed only from Connected; the returned task completes when Closed fires or fails on
        /// error or timeout, and the state reaches Disconnected through OnClosed.
        /// </summary>
        public Task DisconnectAsync()
        {
            lock (stateLock)
            {
                if (state != MessageBusClientState.Connected)
                {
                    throw new InvalidOperationException("Cannot disconnect, because current state is: " + state);
                }
                state = MessageBusClientState.Disconnecting;
            }

            Task waiter = null;

            try
            {
                Logger.Debug("Trying to close websocket connection");

                waiter = GetWebSocketStateChangedTask();

                websocket.Close();

                return waiter;
            }
            catch
            {
                // If Close throws, the waiter is observed and the state is restored to Connected
                // before rethrowing.
                IgnoreWaiterTaskResult(waiter);

                lock (stateLock)
                {
                    state = MessageBusClientState.Connected;
                }

                throw;
            }
        }

        /// <summary>
        /// Each subscription message gets a fresh GUID as its ID and carries the caller's revision
        /// unchanged.
        /// </summary>
        public void SubscribeToOrganizationEvents(long revision)
        {
            VerifyConnected();

            var request = new ClientMessage<SubscribeToOrganizationsEventsRequestDto>
            {
                ID = Guid.NewGuid().ToString(),
                Type = ClientMessageType.SubscribeToOrganizationEvents,
                Body = new SubscribeToOrganizationsEventsRequestDto { Revision = revision }
            };

            var serializedRequest = JsonSerializationHelper.SerializeObject(request);

            SendMessage(serializedRequest);
        }

        public void SubscribeToPolicyEvents(long revision)
        {
            VerifyConnected();

            var request = new ClientMessage<SubscribeToPolicyEventsRequestDto>
            {
                ID = Guid.NewGuid().ToString(),
                Type = ClientMessageType.SubscribeToPolicyEvents,
                Body = new SubscribeToPolicyEventsRequestDto { Revision = revision }
            };

            var serializedRequest = JsonSerializationHelper.SerializeObject(request);

            SendMessage(serializedRequest);
        }

        /// <summary>
        /// One DTO per revision; a null FolderFilter stays null and any other filter is copied into
        /// an array, so an empty input array sends a message with an empty body.
        /// </summary>
        public void SubscribeToFileSpaceEvents(FileSpaceRevision[] fileSpaceRevisions)
        {
            Guard.NotNull(fileSpaceRevisions, "fileSpaceRevisions");
            VerifyConnected();

            var request = new ClientMessage<FileSpaceEventRequestDto[]>
            {
                ID = Guid.NewGuid().ToString(),
                Type = ClientMessageType.FilespaceEventRequest,
                Body = fileSpaceRevisions.Select(fsr => new FileSpaceEventRequestDto
                {
                    Path = fsr.Path.ToString(),
                    Revision = fsr.Revision,
                    FolderFilter = fsr.FolderFilter != null ? fsr.FolderFilter.ToArray() : null
                }).ToArray()
            };

            var serializedRequest = JsonSerializationHelper.SerializeObject(request);

            SendMessage(serializedRequest);
        }

        /// <summary>
        /// Sends one message per item rather than a batch; an empty array sends nothing and skips
        /// the connection check, and if the connection drops mid-loop the earlier items are already
        /// sent when VerifyConnected throws.
        /// </summary>
        public void SendClientFileStatus(ClientFileStatusInfo[] clientFileStatusInfos)
        {
            Guard.NotNull(clientFileStatusInfos, "clientFileStatusInfos");

            foreach (var clientFileStatusInfo in clientFileStatusInfos)
            {
                SendClientFileStatus(clientFileStatusInfo);
            }
        }

        public void SendClientFileStatus(ClientFileStatusInfo clientFileStatusInfo)
        {
            Guard.NotNull(clientFileStatusInfo, "clientFileStatusInfo");
            VerifyConnected();

            var request = new ClientMessage<ClientFileStatusMessageDto>
            {
                ID = Guid.NewGuid().ToString(),
                Type = ClientMessageType.ClientFileStatus,
                Body = new ClientFileStatusMessageDto
                    {
                        Path = clientFileStatusInfo.Path.ToString(),
                        StatusDto = clientFileStatusInfo.Status.ToClientFileStatus()
                    }
            };

            var serializedRequest = JsonSerializationHelper.SerializeObject(request);

            SendMessage(serializedRequest);
        }

        /// <summary>
        /// Every typed send method ends here, and the connection is checked again right before
        /// Send.
        /// </summary>
        public void SendMessage(string message)
        {
            Guard.NotNull(message, "message");
            
            VerifyConnected();

            Logger.Trace("Sending message: {0}", message);

            websocket.Send(message);
        }

        /// <summary>
        /// Only the socket is disposed; state, uptime and event handlers are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (websocket != null)
            {
                websocket.Dispose();
            }
        }

        /// <summary>
        /// Attaches a continuation that logs a faulted waiter, so its exception is observed even
        /// though no caller awaits it.
        /// </summary>
        private static void IgnoreWaiterTaskResult(Task task)
        {
            if (task == null)
            {
                return;
            }

            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Logger.Debug(t.Exception, "Waiter task completed with an error.");
                }
            });
        }

        private static string GetAuthHeader(string token)
        {
            return string.Format("Bearer {0}", token);
        }

        /// <summary>
        /// Maps a socket error to what callers see: null gives a generic error, a message starting
        /// with "HTTP/1.1 401" (case-insensitive) gives AuthenticationException with
        /// InvalidCredentials, and anything else is wrapped in ApplicationException.
        /// </summary>
        private static Exception ConvertWebSocketException(Exception ex)
        {
            if (ex == null)
            {
                return new ApplicationException("Unknown websocket exception.");
            }

            // Workaround for 401 handling
            if (ex.Message.StartsWith("HTTP/1.1 401", StringComparison.InvariantCultureIgnoreCase))
            {
                return new AuthenticationException(AuthenticationErrorCode.InvalidCredentials, ex.Message, ex);
            }

            return new ApplicationException("Websocket exception: " + ex.Message, ex);
        }

        private void VerifyConnected()
        {
            // State is read twice, so the message shows the second read.
            if (State != MessageBusClientState.Connected)
            {
                throw new InvalidOperationException("Message bus is not connected. Current state: " + State);
            }
        }

        /// <summary>
        /// Builds a one-shot waiter: temporary handlers on the current socket set a
        /// ManualResetEvent, and a background task waits up to RequestTimeout. It then throws
        /// TimeoutException on expiry, throws the converted exception after Error, throws if Closed
        /// fired during a connect, and otherwise completes normally; during a disconnect, Closed
        /// counts as success.
        /// </summary>
        private Task GetWebSocketStateChangedTask()
        {
            var websocketStateChanged = new ManualResetEvent(false);
            Exception websocketError = null;

            var websocketClosedOnConnection = false;
            // Captured when the waiter is created, which is why callers set Connecting or
            // Disconnecting before calling; it decides whether a close is a failure and what a
            // timeout does.
            var websocketWasInitiallyConnecting = State == MessageBusClientState.Connecting;

            EventHandler websocketOnOpened = (sender, args) => websocketStateChanged.Set();

            EventHandler<WebSocketClosedEventArgs> websocketOnClosed = (sender, args) =>
            {
                if (websocketWasInitiallyConnecting)
                {
                    websocketClosedOnConnection = true;
                }
                
                websocketStateChanged.Set();
            };

            EventHandler<WebSocketErrorEventArgs> websocketOnError = (sender, args) =>
            {
                websocketError = ConvertWebSocketException(args.Exception);
                websocketStateChanged.Set();
            };

            // The local copy makes the finally block detach from the same instance even if
            // ConnectAsync's recovery sets the field to null meanwhile.
            var taskWebSocket = websocket;

            taskWebSocket.Opened += websocketOnOpened;
            taskWebSocket.Error += websocketOnError;
            taskWebSocket.Closed += websocketOnClosed;

            return Task.Factory.StartOnAnotherThread(() =>
                {
                    try
                    {
                        // The first event to fire ends the wait; if both Error and Closed fired,
                        // the error is checked first and takes precedence.
                        if (!websocketStateChanged.WaitOne(configurationManager.MessageBusConfiguration.RequestTimeout))
                        {
                            if (websocketWasInitiallyConnecting)
                            {
                                Logger.Debug("Connection timeout occurred. Trying to close the socket.");
                                try
                                {
                                    // A connect that timed out is closed so that a late open does
                                    // not leave the socket up while the caller has been told it
                                    // failed.
                                    taskWebSocket.Close();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex, "Cannot close the socket after connection timeout.");
                                }

                                throw new TimeoutException("WebSocket connection timeout.");
                            }

                            throw new TimeoutException("WebSocket disconnection timeout.");
                        }

                        if (websocketError != null)
                        {
                            throw websocketError;
                        }

                        if (websocketClosedOnConnection)
                        {
                            throw new Exception("WebSocket closed on connection.");
                        }
                    }
                    finally
                    {
                        // Runs on every outcome, so later events from this socket cannot reach a
                        // finished waiter.
                        taskWebSocket.Opened -= websocketOnOpened;
                        taskWebSocket.Error -= websocketOnError;
                        taskWebSocket.Closed -= websocketOnClosed;
                    }
                });
        }

        /// <summary>
        /// Builds the socket only when none exists; the Authorization header holds the token
        /// current at build time, and a reused socket keeps it until the socket is recreated.
        /// </summary>
        private void EnsureWebSocketConfigured()
        {
            if (websocket != null)
            {
                return;
            }

            Logger.Debug("Configuring websocket");

            var configuration = configurationManager.MessageBusConfiguration;

            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(
                    HttpRequestHeader.Authorization.ToString(), 
                    GetAuthHeader(authTokenManager.CurrentToken)),
                new KeyValuePair<string, string>(
                    "X-Client-ID", 
                    configuration.ClientInfo.ID.ToString()),
                new KeyValuePair<string, string>(
                    "User-Agent", 
                    configuration.ClientInfo.UserAgent)
            };

            websocket = webSocketFactory.CreateWebSocket(configuration.BaseUri, headers, proxyOverride);

            // Permanent handlers that own state changes; the waiter's temporary handlers only
            // report outcomes to ConnectAsync and DisconnectAsync.
            websocket.Opened += OnOpened;
            websocket.Error += OnError;
            websocket.Closed += OnClosed;
            websocket.MessageReceived += OnMessageReceived;
        }

        private void OnOpened(object sender, EventArgs e)
        {
            // State and start time are set before Connected is raised, so handlers can send
            // messages straight away.
            lock (stateLock)
            {
                state = MessageBusClientState.Connected;
                connectionTime = timeService.GetCurrentTime();
            }

            Logger.Info("Connection established");

            try
            {
                this.RaiseEvent(Connected);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Connected event handler threw exception");
            }
        }

        /// <summary>
        /// Only logs; callers learn of the failure through the waiter's exception.
        /// </summary>
        private void OnError(object sender, WebSocketErrorEventArgs e)
        {
            Logger.Error(e.Exception, "WebSocket exception: {0}", e.Exception.Message);
        }

        private void OnClosed(object sender, WebSocketClosedEventArgs e)
        {
            Logger.Debug("WebSocket closed. Status code: {0}. Reason: {1}. Previous state: {2}.", e.StatusCode, e.Reason, State);

            var wasConnected = false;

            // Any close ends in Disconnected, but uptime is added and Disconnected raised only
            // when the previous state was Connected; a close seen while Connecting or
            // Disconnecting does neither.
            lock (stateLock)
            {
                wasConnected = state == MessageBusClientState.Connected;
                state = MessageBusClientState.Disconnected;

                if (wasConnected)
                {
                    aliveTimeSpan += timeService.GetCurrentTime() - connectionTime;
                }
            }

            if (wasConnected)
            {
                try
                {
                    this.RaiseEvent(Disconnected, new MessageBusDisconnectedEventArgs(e.StatusCode, e.Reason));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Disconnected event handler threw exception");
                }
            }
        }

        /// <summary>
        /// Deserializes to IServerMessage and dispatches by concrete type; an unknown type, a
        /// failed conversion or a throwing handler ends up in the catch below and is logged, so one
        /// bad message does not stop later ones.
        /// </summary>
        private void OnMessageReceived(object sender, WebSocketMessageReceivedEventArgs e)
        {
            Logger.Trace("Message Received: {0}", e.Message);

            try
            {
                var baseEvent = JsonSerializationHelper.DeserializeFromString<IServerMessage>(e.Message);
           
                Switch.OnType(baseEvent)

                .Case<ServerMessage<EventDto>>(m =>
                { 
                    // Generic events are converted first, then split into file-space events and
                    // client commands; any other event class throws.
                    Switch.OnType(m.Body.ToServerEvent(false)).Case<Sync.Common.Entities.Events.FileSpace.ServerFileSpaceEvent>(ev =>
                        this.RaiseEvent(FileSpaceEventReceived, new FileSpaceEventArgs(ev)))

                        .Case<Sync.Common.Entities.Events.ClientCommands.ClientCommand>(c =>
                            this.RaiseEvent(ClientCommandReceived, new ClientCommandEventArgs(c)))

                        .OtherwiseThrow("Unexpected event class");
                
                })

                .Case<ServerMessage<ClientFileStatusReportDto>>(m =>
                {
                    // Status reports, organization events and policy events are each converted
                    // from their DTO and raised on their own event.
                    ClientFileStatusReportDto dto = m.Body;
                    this.RaiseEvent(ClientFileStatusEventReceived, new ClientFileStatusEventArgs(dto.ToClientFileStatusReport()));
                })
                .Case<ServerMessage<OrganizationEventDto>>(m =>
                 {
                    OrganizationEventDto dto = m.Body;
                    this.RaiseEvent(OrganizationEventRecieved, new OrganizationEventArgs(dto.ToOrganizationEvent()));
                })
                .Case<ServerMessage<PolicyEventDto>>(m =>
                {
                    PolicyEventDto dto = m.Body;
                    this.RaiseEvent(PolicyEventRecieved, new PolicyEventArgs(dto.ToPolicyEvent()));
                })
                .OtherwiseThrow("Unexpected message");
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex, "Failed to process message: {0}", e.Message);
            }
        }
    }
}
