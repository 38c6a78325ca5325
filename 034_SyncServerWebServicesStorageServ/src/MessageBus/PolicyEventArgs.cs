/*
 * Delivers one policy event to event handlers; the constructor checks it with Guard.NotNull and
 * keeps it in a privately set property.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Events.PolicyEvents;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    public class PolicyEventArgs : EventArgs
    {
        public PolicyEventArgs(PolicyEvent policyEvent)
        {
            Guard.NotNull(policyEvent, "policyEvent");

            PolicyEvent = policyEvent;
        }

        public PolicyEvent PolicyEvent { get; private set; }
    }
}
