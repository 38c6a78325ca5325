/*
 * Applies a rule set in two steps. LockResourcesAndValidatePolicyRuleSetChange locks resources and
 * validates the change from the old set to the new one. ApplyPolicyRuleSet then refuses to run
 * unless that step finished without throwing. Dispose always calls UnlockResources, whether or not
 * locking happened.
 */
namespace Sync.Desktop.Core.Policies.Impl
{
    using System;

    using Sync.Common.Entities.Policies.Rules;

    public abstract class PolicyRuleSetApplierBase<T> : IPolicyRuleSetApplier<T>, IDisposable where T : PolicyRule
    {
        private bool lockedAndValidated;

        protected abstract void ApplyPolicyRuleSetInternal();

        protected abstract void ValidatePolicyRuleSetChangeInternal(IRuleSet<T> oldPolicyRuleSet, IRuleSet<T> newPolicyRuleSet);

        protected abstract void LockResources();

        protected abstract void UnlockResources();

        public void LockResourcesAndValidatePolicyRuleSetChange(IRuleSet<T> oldPolicyRuleSet, IRuleSet<T> newPolicyRuleSet)
        {
            // If validation throws, the flag stays false, but the resources stay locked until
            // Dispose.
            this.LockResources();

            ValidatePolicyRuleSetChangeInternal(oldPolicyRuleSet, newPolicyRuleSet);
            
            this.lockedAndValidated = true;
        }

        public void ApplyPolicyRuleSet()
        {
            if (!this.lockedAndValidated)
            {
                throw new InvalidOperationException("Cannot apply policy ruleset without lock and validation");
            }

            ApplyPolicyRuleSetInternal();
        }

        public void Dispose()
        {
            this.UnlockResources();
        }
    }
}
