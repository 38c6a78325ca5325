using System.Net;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus.Impl.Proxy
{
    /// <summary>
    /// Opens the websocket's connection through an HTTP proxy with CONNECT.
    /// </summary>
    internal sealed class HttpConnectProxy : SuperSocket.ClientEngine.Proxy.HttpConnectProxy
    {
        public HttpConnectProxy(EndPoint proxyEndPoint)
            : base(proxyEndPoint)
        {
        }
    }
}
