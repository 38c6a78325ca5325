/*
 * Event for a policy, holding an action, date and revision like the organization events but
 * standing alone rather than deriving from OrganizationEvent; the policy is guarded as not null.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies;

namespace Sync.Common.Entities.Events.PolicyEvents
{
    public class PolicyEvent
    {
        public PolicyEvent(ServerEventAction action, DateTime date, long revision, Policy policy)
        {
            Guard.NotNull(policy, "policy");

            Action = action;
            Date = date;
            Revision = revision;
            Policy = policy;
        }

        public ServerEventAction Action { get; private set; }
        public DateTime Date { get; private set; }
        public long Revision { get; private set; }

        public Policy Policy { get; private set; }
    }
}
