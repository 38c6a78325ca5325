/*
 * Delivers one server file space event to event handlers; the constructor checks it with
 * Guard.NotNull, and the private setter keeps it unchanged afterwards.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Events.FileSpace;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public class FileSpaceEventArgs : EventArgs
    {
        public FileSpaceEventArgs(ServerFileSpaceEvent serverEvent)
        {
            Guard.NotNull(serverEvent, "serverEvent");

            ServerEvent = serverEvent;
        }

        public ServerFileSpaceEvent ServerEvent { get; private set; }
    }
}
