/*
 * Creates the websocket that the message bus client connects through. It pairs the given address
 * and headers with a proxy and an Origin derived from that address, and returns the socket
 * unopened.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sync.Server.WebServices.StorageService.Client.MessageBus.Impl.Proxy;
using WebSocket4Net;
using System.Net;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus.Impl
{
    public sealed class WebSocket4NetWebSocketFactory : IWebSocketFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public IWebSocket CreateWebSocket(Uri baseUri, List<KeyValuePair<string, string>> headers, IWebProxy proxyOverride = null)
        {
            // A proxy passed in takes precedence; without one, the system's configured web proxy
            // is used.
            var proxy = proxyOverride ?? WebRequest.GetSystemWebProxy();
            var webSocket = new WebSocket4NetWebSocket(baseUri, headers, GetOrigin(baseUri)) { Proxy = proxy };
            return webSocket;
        }

        private static Uri GetOrigin(Uri baseUri)
        {
            return new UriBuilder
            {
                Scheme = baseUri.Scheme.ToLower() == "wss" ? "https" : "http",
                Host = baseUri.Host,
                Port = baseUri.Port,
            }.Uri;
        }
    }
}
