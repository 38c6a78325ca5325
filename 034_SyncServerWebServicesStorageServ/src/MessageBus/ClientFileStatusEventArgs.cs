/*
 * Wraps one client file status report for an EventArgs-based event; the report goes through
 * Guard.NotNull first and is then held in a property with a private setter, so it stays fixed
 * after construction.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public class ClientFileStatusEventArgs : EventArgs
    {
        public ClientFileStatusEventArgs(ClientFileStatusReport clientFileStatusReport)
        {
            Guard.NotNull(clientFileStatusReport, "clientFileStatusReport");
            ClientFileStatusReport = clientFileStatusReport;
        }

        public ClientFileStatusReport ClientFileStatusReport { get; private set; }
    }
}
