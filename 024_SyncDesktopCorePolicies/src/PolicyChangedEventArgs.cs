/*
 * Event data carrying the policy before and after a change; both are required to be non-null.
 * PolicyReporter uses the event only as a signal and ignores both values.
 */
namespace Sync.Desktop.Core.Policies
{
    using System;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.Policies;

    public class PolicyChangedEventArgs : EventArgs
    {
        public PolicyChangedEventArgs(Policy oldPolicy, Policy newPolicy)
        {
            Guard.NotNull(oldPolicy, "oldPolicy");
            Guard.NotNull(newPolicy, "newPolicy");
            
            this.OldPolicy = oldPolicy;
            this.NewPolicy = newPolicy;
        }

        public Policy OldPolicy { get; private set; }

        public Policy NewPolicy { get; private set; }
    }
}
