/*
 * Hands out the applied-rule-set provider for a given policy rule type.
 */
using Sync.Common.Entities.Policies.Rules;

namespace Sync.Desktop.Core.Policies.Impl
{
    public interface IAppliedPolicyProviderFactory
    {
        IAppliedPolicyProvider<T> GetAppliedPolicyProvider<T>() where T : PolicyRule;
    }
}
