/*
 * Declares the policy service contract: raising review and effective-change events, reporting the
 * review flag and admin revision, storing an admin policy, applying a folder rule set with
 * optional review, answering whether the admin enforces a rule type, and reconciling approved or
 * applied rules with the effective policy.
 */
using System;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Common.Services;

namespace Sync.Desktop.Core.Policies
{
    public interface IPolicyManager
    {
        event EventHandler PolicyReviewNeeded;
        event EventHandler PolicyReviewNoLongerNeeded;
        event EventHandler<PolicyChangedEventArgs> EffectivePolicyChanged;

        bool NeedPolicyReview { get; }
        bool HasAdminPolicy { get; }
        long AdminPolicyRevision { get; }
        void SetAdminPolicyAndApplyNonConfirmableRules(Policy policy, long revision);
        void ReApplyAdminPolicy();
        Policy GetPolicy(PolicyType policyType);
        void SaveAndApplyFolderPolicy(FolderPolicyRuleSet folderRuleSet, bool wasAdminPolicyReviewed);
        bool IsRuleTypeEnforcedByAdmin(PolicyRuleType ruleType);
        void CheckIfApprovedPolicyNeedsToBeApplied();
        void EnsureEffectivePolicyApplied();
    }
}
