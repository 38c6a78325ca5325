/*
 * Carries one organization event to handlers of an EventArgs-based event; the constructor passes
 * it to Guard.NotNull, then stores it in a property that only this class can set.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Events.OrganizationEvents;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public class OrganizationEventArgs : EventArgs
    {
        public OrganizationEventArgs(OrganizationEvent organizationEvent)
        {
            Guard.NotNull(organizationEvent, "organizationEvent");

            OrganizationEvent = organizationEvent;
        }

        public OrganizationEvent OrganizationEvent { get; private set; }
    }
}
