/*
 * Reports a message bus disconnect to handlers: the status code may be null, and the reason is
 * stored as given without any null check.
 */
using System;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public class MessageBusDisconnectedEventArgs : EventArgs
    {
        public MessageBusDisconnectedEventArgs(int? statusCode, string reason)
        {
            StatusCode = statusCode;
            Reason = reason;
        }

        public int? StatusCode { get; private set; }
        public string Reason { get; private set; }
    }
}
