/*
 * Hands the exception from a websocket error to handlers; the constructor stores it without a null
 * check.
 */
using System;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public class WebSocketErrorEventArgs : EventArgs
    {
        public WebSocketErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
