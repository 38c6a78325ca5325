/*
 * Creates message-bus WebSocket instances, giving each one the supplied proxy or, when none is
 * passed, the system's default web proxy.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Sync.Server.WebServices.StorageService.Client.MessageBus;

namespace Sync.Server.WebServices.Websocket
{
    public class WebSocketFactory : IWebSocketFactory
    {
        #region Constant and statics

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion
        #region Public methods and operators
        /// <summary>
        /// The returned socket is not connected yet; Open must be called before Send.
        /// </summary>
        public IWebSocket CreateWebSocket(Uri baseUri, List<KeyValuePair<string, string>> headers, IWebProxy proxyOverride = null)
        {
            return new WebSocket(baseUri, headers)
            {
                Proxy = proxyOverride != null ? proxyOverride : WebRequest.GetSystemWebProxy()
            };
        }
        #endregion
    }
}
