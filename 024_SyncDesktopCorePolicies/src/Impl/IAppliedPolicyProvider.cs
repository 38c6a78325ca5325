/*
 * Reports the rule set currently applied for one policy rule type.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Policies.Rules;

namespace Sync.Desktop.Core.Policies.Impl
{
    public interface IAppliedPolicyProvider<T> where T : PolicyRule
    {
        IRuleSet<T> GetCurrentlyAppliedPolicyRuleSet();
    }
}
