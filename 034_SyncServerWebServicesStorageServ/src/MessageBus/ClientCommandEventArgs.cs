/*
 * Carries one client command to handlers of an EventArgs-based event; the constructor passes the
 * command to Guard.NotNull before storing it in a property only this class can set.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Events.ClientCommands;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public class ClientCommandEventArgs : EventArgs
    {
        public ClientCommandEventArgs(ClientCommand clientCommand)
        {
            Guard.NotNull(clientCommand, "clientCommand");

            ClientCommand = clientCommand;
        }

        public ClientCommand ClientCommand { get; private set; }
    }
}
