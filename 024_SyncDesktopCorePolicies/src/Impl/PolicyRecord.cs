/*
 * Holds one stored policy entry: a policy type, its policy and a revision number. Values are set
 * once in the constructor and cannot be changed from outside the class.
 */
namespace Sync.Desktop.Core.Policies.Impl
{
    using Sync.Common.Contracts;
    using Sync.Common.Entities.Policies;

    public class PolicyRecord
    {
        public PolicyRecord(PolicyType policyType, Policy policy, long revision)
        {
            this.PolicyType = policyType;
            this.Policy = policy;
            this.Revision = revision;
        }

        public PolicyType PolicyType { get; private set; }

        public Policy Policy { get; private set; }

        public long Revision { get; private set; }
    }
}
