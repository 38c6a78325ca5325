/*
 * Creates a web socket for a base address with extra headers. The optional proxyOverride defaults
 * to null.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public interface IWebSocketFactory
    {
        /// <summary>
        /// Headers are given as a list of pairs, so the same header name can appear more than once.
        /// </summary>
        IWebSocket CreateWebSocket(Uri baseUri, List<KeyValuePair<string, string>> headers, IWebProxy proxyOverride = null);
    }
}
