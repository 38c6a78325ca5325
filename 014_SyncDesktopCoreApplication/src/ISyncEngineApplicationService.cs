/*
 * Adds an Initialize step and a client registration failure event to IApplicationService.
 */
using System;

namespace Sync.Desktop.Core.Application
{
    public interface ISyncEngineApplicationService : IApplicationService
    {
        event EventHandler<ClientRegistrationFailedEventArgs> ClientRegistrationFailed;

        void Initialize();
    }
}
