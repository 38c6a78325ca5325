/*
 * Exposes one event, InvalidCredentials, which carries plain EventArgs.
 */
using System;

namespace Sync.Desktop.Core.Application
{
    public interface IMessageBusConnectorService
    {
        event EventHandler InvalidCredentials;
    }
}
