/*
 * Loads the stored policy records and replaces the whole stored set with new ones.
 */
using System.Collections.Generic;
using Sync.Common.Entities.Policies;

namespace Sync.Desktop.Core.Policies.Impl
{
    public interface IPolicyRepository
    {
        IEnumerable<PolicyRecord> GetPolicies();
        void ReplacePolicies(IEnumerable<PolicyRecord> newPolicies);
    }
}
