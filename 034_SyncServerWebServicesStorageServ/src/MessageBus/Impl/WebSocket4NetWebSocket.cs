/*
 * Wraps a WebSocket4Net client behind IWebSocket. The constructor fixes the URI, headers, origin
 * and protocol version, sets the receive buffer and automatic pings, and re-raises the inner
 * socket's open, error, close and message events as this wrapper's own, with its own argument
 * types. An optional IWebProxy is resolved for the socket's address and applied as an HTTP CONNECT
 * tunnel. After Dispose, Send, Open and both proxy accessors throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.StorageService.Client.MessageBus.Impl.Proxy;
using IProxyConnector = SuperSocket.ClientEngine.IProxyConnector;
using System.Net;
using WebSocket4Net;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus.Impl
{
    // Implementation of IWebSocket which uses 3rd party library WebSocket4Net.
    internal sealed class WebSocket4NetWebSocket : IWebSocket
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly WebSocket4Net.WebSocket innerWebSocket;
        private readonly Uri uri;
        private bool disposed;
        private IWebProxy webProxy;

        public WebSocket4NetWebSocket(Uri uri, List<KeyValuePair<string, string>> headers, Uri origin)
        {
            Guard.NotNull(uri, "uri");
            Guard.NotNull(headers, "headers");
            Guard.NotNull(origin, "origin");

            this.uri = uri;

            // The empty string is the subprotocol argument, so no subprotocol is requested.
            innerWebSocket = new WebSocket4Net.WebSocket(
                uri.ToString(),
                string.Empty,
                null, // cookies
                headers,
                null, // userAgent
                origin.ToString(),
                WebSocketVersion.Rfc6455);

            innerWebSocket.ReceiveBufferSize = WebsocketConstants.ReceiveBufferSize;
            innerWebSocket.AutoSendPingInterval = WebsocketConstants.AutoSendPingInterval;

            // Each forwarded event passes this wrapper as the sender instead of the inner socket.
            innerWebSocket.Opened += (sender, args) => Opened.RaiseEvent(this);
            innerWebSocket.Error +=
                (sender, args) => Error.RaiseEvent(this, new WebSocketErrorEventArgs(args.Exception));
            // The inner Closed event's arguments are typed as plain EventArgs; when they are
            // ClosedEventArgs, their code and reason are passed on, and otherwise both are null.
            innerWebSocket.Closed +=
                (sender, args) => Closed.RaiseEvent(this, new WebSocketClosedEventArgs((args as ClosedEventArgs)?.Code, (args as ClosedEventArgs)?.Reason));
            innerWebSocket.MessageReceived +=
                (sender, args) => MessageReceived.RaiseEvent(this, new WebSocketMessageReceivedEventArgs(args.Message));
        }

        #region IWebSocket Members

        public event EventHandler Opened;
        public event EventHandler<WebSocketErrorEventArgs> Error;
        public event EventHandler<WebSocketClosedEventArgs> Closed;
        public event EventHandler<WebSocketMessageReceivedEventArgs> MessageReceived;

        public IWebProxy Proxy
        {
            set
            {
                EnsureNotDisposed();
                webProxy = value;
                // The inner proxy is cleared first, so a proxy that bypasses this address leaves a
                // direct connection and no earlier proxy stays in place.
                innerWebSocket.Proxy = null;

                if (webProxy != null)
                {
                    // Proxy lookup works on HTTP URIs, so "wss" maps to https and any other scheme
                    // to http, while host, port and path stay the same.
                    var wsUri = new UriBuilder(uri) { Scheme = uri.Scheme.ToLower() == "wss" ? "https" : "http" };
                    var httpUri = wsUri.Uri;

                    if (!webProxy.IsBypassed(httpUri))
                    {
                        var proxyUri = webProxy.GetProxy(httpUri);
                        Logger.Debug("Using proxy for websocket connection: '{0}'", proxyUri);
                        // Only the host and port of the resolved proxy URI are used to build the
                        // CONNECT tunnel.
                        innerWebSocket.Proxy = new HttpConnectProxy(new DnsEndPoint(proxyUri.Host, proxyUri.Port));
                    }
                }
                else
                {
                    innerWebSocket.Proxy = null;
                }
            }

            get
            {
                EnsureNotDisposed();
                return webProxy;
            }
        }

        public void Send(string message)
        {
            Guard.NotNull(message, "message");
            EnsureNotDisposed();
            innerWebSocket.Send(message);
        }

        public void Open()
        {
            EnsureNotDisposed();
            innerWebSocket.Open();
        }

        public void Close()
        {
			innerWebSocket.Close();
        }

        public void Dispose()
        {
            // Repeated Dispose calls return here, so the inner socket is disposed only once.
            if (disposed)
            {
                return;
            }

            innerWebSocket.Dispose();
            // The flag is set only after the inner dispose succeeds; if that dispose throws, the
            // next Dispose call tries again.
            disposed = true;
        }

        #endregion

        private void EnsureNotDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("Websocket disposed");
            }
        }
    }
}
