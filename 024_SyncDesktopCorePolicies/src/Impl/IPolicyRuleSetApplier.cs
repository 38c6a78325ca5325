/*
 * Applies a rule set change in two steps, validating and locking resources for old-to-new, then
 * applying; PolicyManager runs both inside a using block.
 */
using System;
using Sync.Common.Entities.Policies.Rules;

namespace Sync.Desktop.Core.Policies.Impl
{
    public interface IPolicyRuleSetApplier<T> : IDisposable where T : PolicyRule
    {
        void LockResourcesAndValidatePolicyRuleSetChange(IRuleSet<T> oldPolicyRuleSet, IRuleSet<T> newPolicyRuleSet);

        void ApplyPolicyRuleSet();
    }
}
