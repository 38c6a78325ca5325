namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public static class WebsocketConstants
    {
        // Default receive buffer size in websocket library is 4k, which is too 
        // small for message bus, which may send large messages when many org
        // events has been produced.
        public static readonly int ReceiveBufferSize = 1024 * 1024;

        // Message bus server will disconnect clients without any incoming traffic 
        // e.g. within 30 seconds, therefore the websocket library needs to send 
        // ping packets at shorter intervals than this to/ keep the connection alive.
        public static readonly int AutoSendPingInterval = 15;
    }
}
