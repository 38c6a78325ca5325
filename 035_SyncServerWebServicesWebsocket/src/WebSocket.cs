/*
 * Wraps a ClientWebSocket so callers can open a connection, send text, close it and learn about
 * incoming messages through events. Open replaces the inner socket once it has been used, connects
 * it, and starts a background receive loop. That loop joins text frames into whole messages and
 * raises Closed or Error when the connection ends. The inner socket, its cancellation source and
 * the receive task are shared between the public methods and that loop. Dispose tries Close first,
 * and afterwards the public members throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.StorageService.Client.MessageBus;

namespace Sync.Server.WebServices.Websocket
{
    public class WebSocket : IWebSocket
    {
        #region Constant and statics

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields
        private readonly Uri uri;
        private readonly List<KeyValuePair<string, string>> headers;

        /// <summary>
        /// Not readonly because Open replaces it whenever a used socket has to be reopened.
        /// </summary>
        private ClientWebSocket innerWebSocket;
        private Task messageReceivingTask;
        /// <summary>
        /// Kept so that the next Open can cancel the receive loop of the previous connection.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private bool disposed;
        private IWebProxy proxy;

        #endregion

        #region Constructors
        public WebSocket(Uri uri, List<KeyValuePair<string, string>> headers)
        {
            Guard.NotNull(uri, nameof(uri));
            Guard.NotNull(headers, nameof(headers));

            this.uri = uri;
            // Copied so that later changes to the caller's list don't alter the headers set on
            // sockets created when reopening.
            this.headers = new List<KeyValuePair<string, string>>(headers);
            this.innerWebSocket = CreateWebSocket();
        }
        #endregion

        #region Events
        public event EventHandler Opened;
        public event EventHandler<WebSocketErrorEventArgs> Error;
        public event EventHandler<WebSocketClosedEventArgs> Closed;
        public event EventHandler<WebSocketMessageReceivedEventArgs> MessageReceived;

        #endregion

        #region Public methods and operators

        /// <summary>
        /// CreateWebSocket copies this into the options of each socket it builds, so a change only
        /// affects sockets created after it.
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                this.EnsureNotDisposed();
                return this.proxy;
            }

            set
            {
                this.EnsureNotDisposed();
                this.proxy = value;
            }
        }
        public void Close()
        {
            this.EnsureNotDisposed();

            // A close is only attempted from Open or CloseSent; in None, Connecting or Closed the
            // call does nothing.
            if (this.innerWebSocket.State.IsOneOf(WebSocketState.Open, WebSocketState.CloseSent))
            {
                try
                {
                    Task.Factory.StartOnAnotherThread(() => this.innerWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "closed by request", CancellationToken.None).Await()).Await();
                }
                catch (Exception ex)
                {
                    // Unlike the close in Open, a failure here is logged and rethrown; Dispose
                    // catches it.
                    Logger.Warn("An error occured on closing websocket {0}", ex.Message);
                    throw;
                }
            }
        }

        public void Open()
        {
            this.EnsureNotDisposed();

            // A ClientWebSocket can connect only once, so any socket past None is closed if still
            // live, disposed and replaced by a fresh one with the same headers.
            if (this.innerWebSocket.State != WebSocketState.None)
            {
                if (this.innerWebSocket.State != WebSocketState.Closed)
                {
                    try
                    {
                        // Failures are only logged, so a reopen still proceeds when the network
                        // has already dropped and no closing frame can be sent.
                        Task
                            .Factory
                            .StartOnAnotherThread(
                                () => this.innerWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing websocket before recreation", CancellationToken.None).Await()).Await();
                    }
                    catch (WebSocketException ex)
                    {
                        if (ex.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
                        {
                            Logger.Warn("Websocket could not send closing frame as network was disconnected");
                        }
                        else
                        {
                            Logger.Warn("An error while closing inner websocket before recreation {0}", ex.WebSocketErrorCode);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("An error while closing inner websocket before recreation {0}", ex.Message);
                    }
                }

                this.innerWebSocket.Dispose();
                this.innerWebSocket = CreateWebSocket();
            }

            try
            {
                // Connection failures are only logged here; the state check below turns them into
                // an exception.
                this.innerWebSocket.ConnectAsync(this.uri, CancellationToken.None).Await();
            }
            catch (WebSocketException ex)
            {
                Logger.Warn("Websocket error while connecting: {0}, {1}", ex.WebSocketErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "An error occured while connecting...");
            }

            if (this.innerWebSocket.State == WebSocketState.Open)
            {
                //Message receiving will be stopped when the final "close" message is received
                if (this.cancellationTokenSource != null)
                {
                    // Stops the loop of an earlier connection, if it is still running, before a
                    // new loop starts.
                    this.cancellationTokenSource.Cancel();
                }

                this.cancellationTokenSource = new CancellationTokenSource();

                // The loop runs until the socket leaves Open, a Close frame or an error arrives,
                // or a later Open cancels this source.
                this.messageReceivingTask =
                    Task.Factory.StartOnAnotherThread(
                        () => { this.ReceiveMessages(this.cancellationTokenSource.Token); },
                        TaskCreationOptions.LongRunning, this.cancellationTokenSource.Token);

                // Raised only after the receive loop has started, with the socket already Open, so
                // handlers can call Send.
                this.Opened.RaiseEvent(this);
            }
            else
            {
                // Also reached when ConnectAsync threw, because those exceptions were swallowed
                // above.
                throw new Exception($"Failed to open websocket connection. Current websocket state is {this.innerWebSocket.State}");
            }
        }

        public void Send(string message)
        {
            Guard.NotNull(message, nameof(message));
            this.EnsureNotDisposed();

            if (this.innerWebSocket.State != WebSocketState.Open)
            {
                throw new InvalidOperationException("Inner socket not created or connected");
            }

            // The whole message is encoded as UTF-8 and sent as one frame with endOfMessage set,
            // and the call blocks until the send completes.
            this.innerWebSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Await();
        }

        public void Dispose()
        {
            // Repeated calls return at once.
            if (this.disposed)
            {
                return;
            }

            try
            {
                // Close failures are logged rather than thrown, so the inner socket is still
                // disposed and the object is still marked disposed.
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to close inner websocket. Disposing anyway");
            }

            this.innerWebSocket.Dispose();
            // Set last, because Close and the Proxy getter throw once this is true.
            this.disposed = true;
        }

        #endregion

        #region Methods

        #region Utils

        private void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Websocket disposed");
            }
        }

        /// <summary>
        /// Runs on the task started by Open. Text frames are decoded and appended to
        /// receivedMessage until a frame with EndOfMessage arrives. For example, a message sent as
        /// three frames raises one MessageReceived after the third frame, carrying the three parts
        /// joined in order. Binary frames are ignored.
        /// </summary>
        private void ReceiveMessages(CancellationToken token)
        {
            byte[] receiveBuffer = new byte[WebsocketConstants.ReceiveBufferSize];
            var arraySegment = new ArraySegment<byte>(receiveBuffer);
            string receivedMessage = string.Empty;
            Decoder decoder = Encoding.UTF8.GetDecoder();
            while (this.innerWebSocket.State == WebSocketState.Open && !token.IsCancellationRequested)
            {
                try
                {
                    WebSocketReceiveResult receiveResult = this.innerWebSocket.ReceiveAsync(arraySegment, token).Await();
                    if (receiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        // A Close frame ends the loop, and Closed reports the close status the
                        // peer sent.
                        this.Closed.RaiseEvent(this, new WebSocketClosedEventArgs((int)this.innerWebSocket.CloseStatus.Value, "Closed message received"));
                        break;
                    }

                    if (receiveResult.MessageType == WebSocketMessageType.Text)
                    {
                        // The buffer is reused for every receive, so only the first Count bytes
                        // belong to this frame.
                        int receivedBufferCount = receiveResult.Count;
                        char[] decodedChars = new char[Encoding.UTF8.GetMaxCharCount(receivedBufferCount)];
                        int decodedCount = decoder.GetChars(receiveBuffer, 0, receivedBufferCount, decodedChars, 0, receiveResult.EndOfMessage);
                        receivedMessage += new string(decodedChars, 0, decodedCount);

                        if (receiveResult.EndOfMessage)
                        {
                            string sendMessage = receivedMessage;
                            // Cleared before the event is raised, so the next message starts from
                            // an empty accumulator.
                            receivedMessage = string.Empty;
                            this.MessageReceived.RaiseEvent(this, new WebSocketMessageReceivedEventArgs(sendMessage));
                        }
                    }
                }
                catch (WebSocketException ex)
                {
                    if (ex.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
                    {
                        Logger.Warn("Web socket was disconnected via network disconnection");
                    }
                    else
                    {
                        Logger.Error(ex, "Websocket error occurred");

                    }
                    // Every WebSocketException ends the loop and is reported as Closed, carrying
                    // the exception's ErrorCode rather than a close status.
                    this.Closed.RaiseEvent(this, new WebSocketClosedEventArgs(ex.ErrorCode, "failed"));
                    break;
                }
                catch (Exception ex)
                {
                    Logger.Error("An error occured while receiving websocket messages: {0}", ex.Message);
                    // Any other exception is reported through Error instead of Closed and also
                    // ends the loop.
                    this.Error.RaiseEvent(this, new WebSocketErrorEventArgs(ex));
                    break;
                }
            }
        }

        /// <summary>
        /// Builds an unconnected socket. It sets every stored header on the upgrade request, sends
        /// keep-alive pings every WebsocketConstants.AutoSendPingInterval seconds, and applies the
        /// proxy when one is set.
        /// </summary>
        private ClientWebSocket CreateWebSocket()
        {
            var newWebSocket = new ClientWebSocket();
            foreach (KeyValuePair<string, string> headerKeyValuePair in this.headers)
            {
                newWebSocket.Options.SetRequestHeader(headerKeyValuePair.Key, headerKeyValuePair.Value);
            }
            newWebSocket.Options.KeepAliveInterval = TimeSpan.FromSeconds(WebsocketConstants.AutoSendPingInterval);

            // When no proxy is set, the socket's own default proxy setting is left unchanged.
            if (this.Proxy != null)
            {
                newWebSocket.Options.Proxy = this.proxy;
            }

            return newWebSocket;
        }

        #endregion

        #endregion
    }
}
