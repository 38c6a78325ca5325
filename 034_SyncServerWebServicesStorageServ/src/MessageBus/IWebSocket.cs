/*
 * Disposable web socket abstraction: Open and Close drive the connection and Send writes text.
 * Events report opening, errors, closing and received messages.
 */
using System;
using System.Net;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public interface IWebSocket : IDisposable
    {
        event EventHandler Opened;
        event EventHandler<WebSocketErrorEventArgs> Error;
        event EventHandler<WebSocketClosedEventArgs> Closed;
        event EventHandler<WebSocketMessageReceivedEventArgs> MessageReceived;

        IWebProxy Proxy { get; set; }

        void Send(string message);
        void Open();
        void Close();
    }
}
