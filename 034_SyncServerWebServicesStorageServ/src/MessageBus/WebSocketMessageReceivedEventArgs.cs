/*
 * Event data that carries one message string; the string is set in the constructor and can't be
 * changed afterwards, since its setter is private.
 */
using System;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public class WebSocketMessageReceivedEventArgs : EventArgs {

        public WebSocketMessageReceivedEventArgs(string message)
        {
            Message = message;
        }
        /// <summary>
        /// Holds the string exactly as it was passed in, including null.
        /// </summary>
        public string Message { get; private set; }
    }
}
