/*
 * Keeps the four stored policies (Admin, Effective, ReviewedAdmin, ApproveInProgress) in one
 * dictionary under one lock, and writes the whole set through IPolicyRepository whenever it saves.
 * A new admin policy flows into the effective policy one rule set at a time: enforce, weblink and
 * restore-by-date rules are copied straight in, while schedule and folder rules go through an
 * IPolicyRuleSetApplier that validates first and then applies. ApproveInProgress is saved before
 * an applier runs and Effective after it succeeds, so CheckIfApprovedPolicyNeedsToBeApplied can
 * finish an interrupted change later. After admin changes, the admin rules are compared with the
 * reviewed copy to raise or clear the review events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Services;

namespace Sync.Desktop.Core.Policies.Impl
{
    /// <summary>
    /// Every public property and method reaches EnsureRunning, so each one fails with
    /// InvalidOperationException outside the Running and Starting states; argument guards run
    /// before that check.
    /// </summary>
    public class PolicyManager : Service, IPolicyManager
    {
        #region Fields
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IPolicyRuleSetApplierFactory policyRuleSetApplierFactory;
        private readonly IAppliedPolicyProviderFactory appliedPolicyProviderFactory;
        private readonly IPolicyRepository policyRepository;

        /// <summary>
        /// Guards policies, adminPolicyRevision and needPolicyReview. C# lock is re-entrant, so a
        /// method holding it can call GetPolicy, HasAdminPolicy and the other locked members
        /// without deadlocking.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Null until DoStart loads it. After start it holds Effective, ReviewedAdmin and
        /// ApproveInProgress, plus Admin once an admin policy has been stored or loaded.
        /// </summary>
        private Dictionary<PolicyType, Policy> policies;
        /// <summary>
        /// Null means no admin policy; HasAdminPolicy checks this field, not the dictionary.
        /// DoStart restores it from the Admin record's Revision, and it is saved only with the
        /// Admin record.
        /// </summary>
        private long? adminPolicyRevision;
        /// <summary>
        /// Set only by CheckIfAdminFolderPolicyNeedsReview and reflects the last comparison it
        /// made.
        /// </summary>
        private bool needPolicyReview;
        #endregion

        #region Constructors

        public PolicyManager(IPolicyRepository policyRepository, IPolicyRuleSetApplierFactory policyRuleSetApplierFactory, IAppliedPolicyProviderFactory appliedPolicyProviderFactory)
        {
            Guard.NotNull(policyRepository, "policyRepository");
            Guard.NotNull(policyRuleSetApplierFactory, "policyRuleSetApplierFactory");
            Guard.NotNull(appliedPolicyProviderFactory, "appliedPolicyProviderFactory");

            this.appliedPolicyProviderFactory = appliedPolicyProviderFactory;
            this.policyRepository = policyRepository;
            this.policyRuleSetApplierFactory = policyRuleSetApplierFactory;
        }
        #endregion

        #region Events
        public event EventHandler<PolicyChangedEventArgs> EffectivePolicyChanged;
        public event EventHandler PolicyReviewNeeded;
        public event EventHandler PolicyReviewNoLongerNeeded;
        #endregion

        #region Properties
        public bool NeedPolicyReview
        {
            get
            {
                lock (syncRoot)
                {
                    EnsureRunning();
                    return needPolicyReview;
                }
            }
            // Unlike the getter, the setter skips EnsureRunning, so the flag can be written in any
            // state.
            private set
            {
                lock (syncRoot)
                {
                    needPolicyReview = value;
                }
            }
        }

        public bool HasAdminPolicy
        {
            get
            {
                lock (syncRoot)
                {
                    EnsureRunning();
                    return adminPolicyRevision.HasValue;
                }
            }
        }

        /// <summary>
        /// Throws when no admin policy has been set instead of returning a default, so callers
        /// should check HasAdminPolicy first.
        /// </summary>
        public long AdminPolicyRevision
        {
            get
            {
                lock (syncRoot)
                {
                    EnsureRunning();
                    if (!adminPolicyRevision.HasValue)
                    {
                        throw new InvalidOperationException("Admin policy revision is not available.");
                    }

                    return adminPolicyRevision.Value;
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Stores the admin policy and revision, then folds its enforce, schedule, weblink and
        /// restore-by-date rule sets into the effective policy one after another. Each helper
        /// rebuilds from the current policies[Effective], so earlier replacements carry into later
        /// ones. Folder rules are not copied here.
        /// </summary>
        public void SetAdminPolicyAndApplyNonConfirmableRules(Policy policy, long revision)
        {
            Guard.NotNull(policy, "policy");
            // A revision of zero is accepted, and SavePolicies also writes 0 when no revision is
            // held.
            Guard.Requires(revision >= 0, "revision");

            Policy effectivePolicy;
            bool hasEffectivePolicyChanged;

            lock (syncRoot)
            {
                EnsureRunning();

                policies[PolicyType.Admin] = policy;
                adminPolicyRevision = revision;
                // Admin is persisted before any effective change, so if the schedule applier below
                // fails, the new admin policy and revision are still saved.
                SavePolicies();

                // Captured before the helpers replace policies[Effective]. It supplies the old
                // rule sets compared below and serves as the old policy in the changed event.
                effectivePolicy = policies[PolicyType.Effective];
                var adminEnforceRuleSet = GetPolicy(PolicyType.Admin).GetEnforcePolicyRuleSetCopy();
                var effectiveEnforceRuleSet = effectivePolicy.GetEnforcePolicyRuleSetCopy();
                var hasEffectiveEnforceRuleSetChanged = ApplyPolicyWithoutValidation(adminEnforceRuleSet, effectiveEnforceRuleSet);

                var effectiveScheduleRuleSet = effectivePolicy.GetScheduleRuleSetCopy();
                var adminScheduleRuleSet = GetPolicy(PolicyType.Admin).GetScheduleRuleSetCopy();
                // Schedule rules are the only ones here that go through an applier. An exception
                // from it propagates out of this method, the lock is released and no event is
                // raised.
                var hasEffectiveScheduleRuleSetChanged = ApplySchedulePolicy(adminScheduleRuleSet, effectiveScheduleRuleSet);

                var effectiveWeblinkRuleSet = effectivePolicy.GetWeblinkRuleSetCopy();
                var adminWeblinkRuleSet = GetPolicy(PolicyType.Admin).GetWeblinkRuleSetCopy();
                var hasEffectiveWeblinkRuleSetChanged = ApplyPolicyWithoutValidation(adminWeblinkRuleSet, effectiveWeblinkRuleSet);
                
                var effectiveRestoreByDateRuleSet = effectivePolicy.GetRestoreByDatePolicyRuleSetCopy();
                var adminRestoreByDateRuleSet = GetPolicy(PolicyType.Admin).GetRestoreByDatePolicyRuleSetCopy();
                var hasEffectiveRestoreByDateRuleSetChanged = ApplyPolicyWithoutValidation(adminRestoreByDateRuleSet, effectiveRestoreByDateRuleSet);

                hasEffectivePolicyChanged = hasEffectiveEnforceRuleSetChanged || 
                                            hasEffectiveScheduleRuleSetChanged || 
                                            hasEffectiveWeblinkRuleSetChanged ||
                                            hasEffectiveRestoreByDateRuleSetChanged;
            }
            
            // Raised after the lock is released, so handlers can call back into the manager.
            if (hasEffectivePolicyChanged)
            {
                this.RaiseEvent(EffectivePolicyChanged, new PolicyChangedEventArgs(effectivePolicy, GetPolicy(PolicyType.Effective)));
            }

            // Runs on every call, even when nothing changed, because a new admin folder or enforce
            // rule set can need review without altering the effective policy.
            CheckIfAdminFolderPolicyNeedsReview();
        }

        public void ReApplyAdminPolicy()
        {
            lock (syncRoot)
            {
                EnsureRunning();
                // Resets the reviewed copy in memory only; it reaches the repository at the next
                // SavePolicies. With an empty reviewed copy, the check below raises
                // PolicyReviewNeeded in two cases: the admin folder rules differ from both the
                // effective rules and those of Policy.Empty, or the admin enforce rules differ
                // from those of Policy.Empty.
                policies[PolicyType.ReviewedAdmin] = Policy.Empty;
            }
            CheckIfAdminFolderPolicyNeedsReview();
        }

        public Policy GetPolicy(PolicyType policyType)
        {
            lock (syncRoot)
            {
                EnsureRunning();
                
                // Admin is the key that can be missing, since it is absent until an admin policy
                // is stored; DoStart fills in the other three.
                if (!policies.ContainsKey(policyType))
                {
                    throw new InvalidOperationException(string.Format("{0} policy is not set yet", policyType));
                }
                return policies[policyType];
            }
        }

        /// <summary>
        /// Saves a caller-chosen folder rule set as effective and applies it, and can also mark the
        /// current admin folder and enforce rules as reviewed.
        /// </summary>
        public void SaveAndApplyFolderPolicy(FolderPolicyRuleSet folderRuleSet, bool wasAdminPolicyReviewed)
        {
            Guard.NotNull(folderRuleSet, "folderRuleSet");
            Policy oldEffectivePolicy;
            Policy currentEffectivePolicy;
            lock (syncRoot)
            {
                EnsureRunning();

                if (!HasAdminPolicy)
                {
                    throw new PolicyException("Admin policy is not set yet");
                }

                if (IsRuleTypeEnforcedByAdmin(PolicyRuleType.Folder))
                {
                    // Both sides are normalized before comparing. When the admin enforces folder
                    // rules, the caller may only submit a set that normalizes to the admin's own
                    // folder rule set.
                    if (policies[PolicyType.Admin].GetFolderRuleSetCopy().GetNormalizedRuleSet() != folderRuleSet.GetNormalizedRuleSet())
                    {
                        throw new InvalidOperationException("Enforced admin policies cannot be overridden");
                    }
                }
                else
                {
                    // Reached whenever folder rules are not enforced, including when the enforce
                    // rule set has no rules at all.
                    Logger.Info("As admin policy does not contain any enforced rules, consider none is enforced");
                }

                oldEffectivePolicy = policies[PolicyType.Effective];

                // When the folder rules already match, the applier is skipped, but the
                // reviewed-copy update and the save below still run.
                if (oldEffectivePolicy.GetFolderRuleSetCopy() != folderRuleSet)
                {
                    using (var policyRuleSetApplier = policyRuleSetApplierFactory.CreatePolicyRuleSetApplier<FolderPolicyRule>())
                    {
                        var newEffectivePolicy = policies[PolicyType.Effective].GetPolicyWithReplacedRuleSet(folderRuleSet);

                        // Validation and resource locking happen before anything is recorded, so a
                        // rejected change throws out of the using block and leaves the stored
                        // policies untouched.
                        policyRuleSetApplier.LockResourcesAndValidatePolicyRuleSetChange(policies[PolicyType.Effective].GetFolderRuleSetCopy(), newEffectivePolicy.GetFolderRuleSetCopy());

                        // ApproveInProgress is saved before applying. If ApplyPolicyRuleSet
                        // throws, Effective keeps the old folder rules while ApproveInProgress
                        // holds the new ones, and CheckIfApprovedPolicyNeedsToBeApplied retries
                        // the folder change later.
                        policies[PolicyType.ApproveInProgress] = newEffectivePolicy;

                        SavePolicies();
                        policyRuleSetApplier.ApplyPolicyRuleSet();

                        policies[PolicyType.Effective] = newEffectivePolicy;

                        SavePolicies();
                    }
                }

                if (wasAdminPolicyReviewed && HasAdminPolicy)
                {
                    var reviewedPolicy = policies[PolicyType.Admin];
                    // Only the folder and enforce rule sets of the reviewed copy are replaced with
                    // the admin's; its other rule sets stay as they were.
                    policies[PolicyType.ReviewedAdmin] = policies[PolicyType.ReviewedAdmin].GetPolicyWithReplacedRuleSet(reviewedPolicy.GetFolderRuleSetCopy()).GetPolicyWithReplacedRuleSet(reviewedPolicy.GetEnforcePolicyRuleSetCopy());
                }

                SavePolicies();
                currentEffectivePolicy = policies[PolicyType.Effective];
            }
            // Fires outside the lock and only when the effective policy was replaced, so an
            // unchanged folder set raises no event.
            if (oldEffectivePolicy != currentEffectivePolicy)
            {
                this.RaiseEvent(EffectivePolicyChanged, new PolicyChangedEventArgs(oldEffectivePolicy, currentEffectivePolicy));
            }

            if (wasAdminPolicyReviewed)
            {
                CheckIfAdminFolderPolicyNeedsReview();
            }
        }

        /// <summary>
        /// Throws PolicyException, not InvalidOperationException, when no admin revision is held.
        /// </summary>
        public bool IsRuleTypeEnforcedByAdmin(PolicyRuleType ruleType)
        {
            if (!HasAdminPolicy)
            {
                throw new PolicyException("Admin policy is not set yet");
            }

            return IsRuleTypeEnforcedByPolicy(ruleType, PolicyType.Admin);
        }

        /// <summary>
        /// Finishes a half-done change. Wherever ApproveInProgress differs from Effective in its
        /// enforce, schedule or folder rule set, that rule set is brought into Effective. Weblink
        /// and restore-by-date rule sets are not compared here.
        /// </summary>
        public void CheckIfApprovedPolicyNeedsToBeApplied()
        {
            lock (syncRoot)
            {
                EnsureRunning();
                // Returns at once when ApproveInProgress equals Policy.Empty, the value DoStart
                // gives it when no record was stored.
                if (GetPolicy(PolicyType.ApproveInProgress) == Policy.Empty)
                {
                    return;
                }

                var approvedEnforceRuleSet = GetPolicy(PolicyType.ApproveInProgress).GetEnforcePolicyRuleSetCopy();
                var effectiveEnforceRuleSet = GetPolicy(PolicyType.Effective).GetEnforcePolicyRuleSetCopy();

                // Enforce rules need no applier, so they are copied straight into Effective and
                // saved.
                if (approvedEnforceRuleSet != effectiveEnforceRuleSet)
                {
                    var policyWithReplacedEnforceRuleSet = GetPolicy(PolicyType.Effective).GetPolicyWithReplacedRuleSet(approvedEnforceRuleSet);
                    policies[PolicyType.Effective] = policyWithReplacedEnforceRuleSet;
                    SavePolicies();
                }


                var approvedScheduleRuleSet = GetPolicy(PolicyType.ApproveInProgress).GetScheduleRuleSetCopy();
                var effectiveScheduleRuleSet = GetPolicy(PolicyType.Effective).GetScheduleRuleSetCopy();
                if (approvedScheduleRuleSet != effectiveScheduleRuleSet)
                {
                    // Failures are logged and swallowed so the folder step below still runs.
                    // Effective keeps its old schedule rules, and the next call tries again.
                    try
                    {
                        using (var policyRuleSetApplier = policyRuleSetApplierFactory.CreatePolicyRuleSetApplier<SchedulePolicyRule>())
                        {
                            policyRuleSetApplier.LockResourcesAndValidatePolicyRuleSetChange(effectiveScheduleRuleSet, approvedScheduleRuleSet);
                            policyRuleSetApplier.ApplyPolicyRuleSet();

                            var policyWithReplacedScheduleRuleSet = GetPolicy(PolicyType.Effective).GetPolicyWithReplacedRuleSet(approvedScheduleRuleSet);
                            policies[PolicyType.Effective] = policyWithReplacedScheduleRuleSet;
                            SavePolicies();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to auto reapply approved scheduled policy ruleset");
                    }
                }

                // Read after the earlier steps, so Effective here already includes any enforce or
                // schedule replacement made above.
                var effectiveFolderRuleSet = GetPolicy(PolicyType.Effective).GetFolderRuleSetCopy();
                var approvedFolderRuleSet = GetPolicy(PolicyType.ApproveInProgress).GetFolderRuleSetCopy();
                if (effectiveFolderRuleSet != approvedFolderRuleSet)
                {
                    Logger.Info("Trying to reapply approved folder policy rule set {0}", approvedFolderRuleSet);
                    try
                    {
                        using (var policyRuleSetApplier = policyRuleSetApplierFactory.CreatePolicyRuleSetApplier<FolderPolicyRule>())
                        {
                            policyRuleSetApplier.LockResourcesAndValidatePolicyRuleSetChange(effectiveFolderRuleSet, approvedFolderRuleSet);
                            policyRuleSetApplier.ApplyPolicyRuleSet();

                            var policyWithReplacedFolderRuleSet = GetPolicy(PolicyType.Effective).GetPolicyWithReplacedRuleSet(approvedFolderRuleSet);
                            policies[PolicyType.Effective] = policyWithReplacedFolderRuleSet;
                            SavePolicies();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to auto reapply approved folder policy ruleset");
                    }
                }
            }
        }

        /// <summary>
        /// Compares the folder rule set the applied-policy provider reports as in force with the
        /// effective one, and reapplies the effective set if they differ. The stored policies are
        /// not changed, and failures are only logged.
        /// </summary>
        public void EnsureEffectivePolicyApplied()
        {
            lock (syncRoot)
            {
                var currentPolicy = appliedPolicyProviderFactory.GetAppliedPolicyProvider<FolderPolicyRule>().GetCurrentlyAppliedPolicyRuleSet();
                var targetPolicy = GetPolicy(PolicyType.Effective).GetFolderRuleSetCopy();

                // Static object.Equals is used, so a null applied rule set compares unequal to a
                // non-null target instead of throwing.
                if (!Equals(currentPolicy, targetPolicy))
                {
                    try
                    {
                        using (var policyRuleSetApplier = policyRuleSetApplierFactory.CreatePolicyRuleSetApplier<FolderPolicyRule>())
                        {
                            policyRuleSetApplier.LockResourcesAndValidatePolicyRuleSetChange(currentPolicy, targetPolicy);
                            policyRuleSetApplier.ApplyPolicyRuleSet();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to auto reapply approved folder policy ruleset");
                    }
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Loads all stored records into the dictionary, fills in missing entries, pushes the
        /// effective schedule through the schedule applier, and checks whether review is needed.
        /// </summary>
        protected override void DoStart()
        {
            lock (syncRoot)
            {
                var policyRecords = policyRepository.GetPolicies().ToArray();
                // ToDictionary throws if the repository returns two records with the same
                // PolicyType.
                policies = policyRecords.ToDictionary(r => r.PolicyType, r => r.Policy);

                if (policyRecords.Length == 0)
                {
                    // On a first start this writes default Effective and ApproveInProgress
                    // policies. The Empty ReviewedAdmin entry added below is saved only with the
                    // next SavePolicies.
                    CreateAndSaveInitialPolicySet();
                }

                // Read from the loaded records, not the dictionary. With no Admin record the
                // revision stays null and HasAdminPolicy is false.
                var settings = policyRecords.FirstOrDefault(r => r.PolicyType == PolicyType.Admin);
                if (settings != null)
                {
                    adminPolicyRevision = settings.Revision;
                }

                if (!policies.ContainsKey(PolicyType.Effective))
                {
                    policies[PolicyType.Effective] = Policy.Empty;
                }

                if (!policies.ContainsKey(PolicyType.ReviewedAdmin))
                {
                    policies[PolicyType.ReviewedAdmin] = Policy.Empty;
                }

                if (!policies.ContainsKey(PolicyType.ApproveInProgress))
                {
                    policies[PolicyType.ApproveInProgress] = Policy.Empty;
                }
            }

            // Runs outside the lock. Passing an empty SchedulePolicyRuleSet as the old set makes
            // the applier treat the whole effective schedule as new on each start.
            using (var schedulePolicyApplier = policyRuleSetApplierFactory.CreatePolicyRuleSetApplier<SchedulePolicyRule>())
            {
                schedulePolicyApplier.LockResourcesAndValidatePolicyRuleSetChange(new SchedulePolicyRuleSet(), policies[PolicyType.Effective].GetScheduleRuleSetCopy());
                schedulePolicyApplier.ApplyPolicyRuleSet();
            }

            // Called during start, which is why EnsureRunning accepts Starting as well as Running.
            CheckIfAdminFolderPolicyNeedsReview();
        }

        /// <summary>
        /// this method should be under lock
        /// </summary>
        private bool ApplyPolicyWithoutValidation<T>(IRuleSet<T> adminPolicyRuleSet, IRuleSet<T> effectivePolicyRuleSet) where T : PolicyRule
        {
            // Puts the admin rule set into the effective policy without an applier, stores the
            // result as both ApproveInProgress and Effective, and returns whether anything
            // changed. For example, equal weblink sets return false and save nothing.
            if (!adminPolicyRuleSet.Equals(effectivePolicyRuleSet))
            {
                var policyWithReplacedEnforceRuleSet = policies[PolicyType.Effective].GetPolicyWithReplacedRuleSet(adminPolicyRuleSet);

                policies[PolicyType.ApproveInProgress] = policyWithReplacedEnforceRuleSet;
                policies[PolicyType.Effective] = policyWithReplacedEnforceRuleSet;
                SavePolicies();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Works like ApplyPolicyWithoutValidation but runs the schedule applier: validate and
        /// lock, save ApproveInProgress, apply, then save Effective. If validation throws, nothing
        /// is stored; if applying throws, ApproveInProgress is left ahead of Effective for
        /// CheckIfApprovedPolicyNeedsToBeApplied.
        /// </summary>
        private bool ApplySchedulePolicy(SchedulePolicyRuleSet adminScheduleRuleSet, SchedulePolicyRuleSet effectiveScheduleRuleSet)
        {
            if (effectiveScheduleRuleSet != adminScheduleRuleSet)
            {
                using (var policyRuleSetApplier = policyRuleSetApplierFactory.CreatePolicyRuleSetApplier<SchedulePolicyRule>())
                {
                    var policyWithReplacedAdminScheduleRuleSet = policies[PolicyType.Effective].GetPolicyWithReplacedRuleSet(adminScheduleRuleSet);

                    policyRuleSetApplier.LockResourcesAndValidatePolicyRuleSetChange(effectiveScheduleRuleSet, policyWithReplacedAdminScheduleRuleSet.GetScheduleRuleSetCopy());

                    policies[PolicyType.ApproveInProgress] = policyWithReplacedAdminScheduleRuleSet;
                    SavePolicies();
                    policyRuleSetApplier.ApplyPolicyRuleSet();

                    policies[PolicyType.Effective] = policyWithReplacedAdminScheduleRuleSet;
                    SavePolicies();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes syncRoot itself, since IsRuleTypeEnforcedByAdmin calls it without holding the
        /// lock.
        /// </summary>
        private bool IsRuleTypeEnforcedByPolicy(PolicyRuleType ruleType, PolicyType policyType)
        {
            lock (syncRoot)
            {
                if (!this.policies.ContainsKey(policyType))
                {
                    throw new InvalidOperationException(string.Format("{0} policy is not set yet", policyType));
                }

                var ruleSet = this.policies[policyType].GetEnforcePolicyRuleSetCopy();

                // An enforce rule set with no rules enforces nothing, so every rule type gets
                // false before IsRuleTypeEnforced is asked.
                if (!ruleSet.GetPolicyRules().Any())
                {
                    return false;
                }

                return ruleSet.IsRuleTypeEnforced(ruleType);
            }
        }

        /// <summary>
        /// Replaces all stored records with the whole dictionary, and every caller holds syncRoot.
        /// The Admin record carries adminPolicyRevision, or 0 when none is held; every other record
        /// carries 0.
        /// </summary>
        private void SavePolicies()
        {
            var policiesToSave = policies.Select(p => new PolicyRecord(p.Key, p.Value, p.Key == PolicyType.Admin ? adminPolicyRevision.GetValueOrDefault() : 0));

            policyRepository.ReplacePolicies(policiesToSave);
        }

        private void CreateAndSaveInitialPolicySet()
        {
            // Both entries get separately built default policies; Admin and ReviewedAdmin are not
            // created here.
            this.policies[PolicyType.Effective] = this.CreateDefaultPolicy();
            this.policies[PolicyType.ApproveInProgress] = this.CreateDefaultPolicy();
            this.SavePolicies();
        }

        /// <summary>
        /// Gathers the reviewed, admin and effective folder rule sets and the reviewed and admin
        /// enforce rule sets under the lock, then compares them and raises events outside it.
        /// </summary>
        private void CheckIfAdminFolderPolicyNeedsReview()
        {
            FolderPolicyRuleSet reviewedAdminFolderPolicyRuleSet;
            FolderPolicyRuleSet adminPolicyRuleSet;
            FolderPolicyRuleSet effectivePolicyRuleSet;

            EnforcePolicyRuleSet reviewedEnforcePolicyRuleSet;
            EnforcePolicyRuleSet adminEnforcePolicyRuleSet;

            lock (syncRoot)
            {
                EnsureRunning();

                // Without an admin policy there is nothing to review, and the flag is left as it
                // was.
                if (!policies.ContainsKey(PolicyType.Admin))
                {
                    return;
                }

                reviewedAdminFolderPolicyRuleSet = GetPolicy(PolicyType.ReviewedAdmin).GetFolderRuleSetCopy();
                // An empty reviewed folder set is compared as it is, without normalizing.
                if (reviewedAdminFolderPolicyRuleSet.GetPolicyRules().Any())
                {
                    reviewedAdminFolderPolicyRuleSet = reviewedAdminFolderPolicyRuleSet.GetNormalizedRuleSet();
                }
                adminPolicyRuleSet = GetPolicy(PolicyType.Admin).GetFolderRuleSetCopy().GetNormalizedRuleSet();
                effectivePolicyRuleSet = GetPolicy(PolicyType.Effective).GetFolderRuleSetCopy().GetNormalizedRuleSet();

                reviewedEnforcePolicyRuleSet = GetPolicy(PolicyType.ReviewedAdmin).GetEnforcePolicyRuleSetCopy();
                adminEnforcePolicyRuleSet = GetPolicy(PolicyType.Admin).GetEnforcePolicyRuleSetCopy();
            }

            // && binds tighter than ||, so review is needed in two cases: the admin folder rules
            // differ from both the effective and the reviewed ones, or the admin enforce rules
            // differ from the reviewed ones. For example, admin folder rules that equal the
            // effective ones but were never reviewed need no review unless the enforce rules
            // differ.
            if (adminPolicyRuleSet != effectivePolicyRuleSet && adminPolicyRuleSet != reviewedAdminFolderPolicyRuleSet || 
                adminEnforcePolicyRuleSet != reviewedEnforcePolicyRuleSet)
            {
                // PolicyReviewNeeded fires on every call that finds a difference, even when the
                // flag was already true, while PolicyReviewNoLongerNeeded fires only when the flag
                // goes from true to false.
                NeedPolicyReview = true;
                this.RaiseEvent(PolicyReviewNeeded);
            }
            else if (NeedPolicyReview)
            {
                NeedPolicyReview = false;
                this.RaiseEvent(PolicyReviewNoLongerNeeded);
            }
        }

        private void EnsureRunning()
        {
            if (Status != ServiceStatus.Running && Status != ServiceStatus.Starting)
            {
                throw new InvalidOperationException("PolicyManager Service is not running");
            }
        }

        private Policy CreateDefaultPolicy()
        {
            // Default used on a first start: a schedule rule with no filters, one folder rule per
            // top-level folder with Downloads the only one given true, a Folder enforce rule given
            // false, and four weblink rules.
            return new Policy(SchedulePolicyRule.NoFilters(),
                                new FolderPolicyRule(Sync.Common.Entities.FileSystem.TopLevelFoldersName.Downloads.GetStringValue(), true),
                                new FolderPolicyRule(Sync.Common.Entities.FileSystem.TopLevelFoldersName.Favourites.GetStringValue(), false),
                                new FolderPolicyRule(Sync.Common.Entities.FileSystem.TopLevelFoldersName.MyFiles.GetStringValue(), false),
                                new FolderPolicyRule(Sync.Common.Entities.FileSystem.TopLevelFoldersName.SharedLibraries.GetStringValue(), false),
                                new FolderPolicyRule(Sync.Common.Entities.FileSystem.TopLevelFoldersName.SharedRecycleBin.GetStringValue(), false),
                                new FolderPolicyRule(Sync.Common.Entities.FileSystem.TopLevelFoldersName.RecycleBin.GetStringValue(), false),
                                new FolderPolicyRule(Sync.Common.Entities.FileSystem.TopLevelFoldersName.Notifications.GetStringValue(), false),
                                new EnforcePolicyRule(PolicyRuleType.Folder, false),
                                new WeblinkPolicyRule(WeblinkLevel.Anyone, false, 0, false, WeblinkUserRestriction.CompanyOnly),
                                new WeblinkPolicyRule(WeblinkLevel.LinkOnly, true, 0, false, WeblinkUserRestriction.CompanyOnly),
                                new WeblinkPolicyRule(WeblinkLevel.UploadOnly, true, 0, false, WeblinkUserRestriction.CompanyOnly),
                                new WeblinkPolicyRule(WeblinkLevel.AnyoneAuth, true, 0, false, WeblinkUserRestriction.CompanyOnly));
        }
        #endregion
    }
}
