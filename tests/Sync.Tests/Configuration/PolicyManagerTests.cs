/*
 * Runs PolicyManager over a PolicyRepository on a temp folder. FolderListApplierFactory records
 * which of three fixed top-level folders each applied folder rule set keeps. The tests cover an
 * admin folder policy that must be reviewed before it is applied, an enforced policy that rejects
 * a user rule set, and the admin revision a restarted manager reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Policies.Impl;
using Xunit;

namespace Sync.Tests.Configuration
{
    /// <summary>
    /// The policy manager over the Policies.db store: an admin folder rule set that needs review, reviewed and
    /// applied to the list of top-level folders that are synced.
    /// </summary>
    public class PolicyManagerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "config-policies-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Shared by every manager a test starts, so AppliedFolderLists collects what each of them
        /// applies.
        /// </summary>
        private readonly FolderListApplierFactory appliers = new FolderListApplierFactory();
        private readonly IConfigurationManager configurationManager;

        public PolicyManagerTests()
        {
            configurationManager = TestConfigurations.SignedIn(folder);
        }

        [Fact]
        public void AdminFolderRules_NeedReview_ThenReviewedRulesAreAppliedToTheFolderList_AndKept()
        {
            var manager = StartManager();
            int reviewNeeded = 0, reviewDone = 0;
            manager.PolicyReviewNeeded += (s, e) => reviewNeeded++;
            manager.PolicyReviewNoLongerNeeded += (s, e) => reviewDone++;
            // Documents synced, downloads not; music has no rule, and the applied list shows it as
            // not synced.
            var adminFolderRules = new FolderPolicyRuleSet(new FolderPolicyRule("documents", true), new FolderPolicyRule("downloads", false));

            // An unenforced folder rule set from the admin needs the user's review, so it raises
            // PolicyReviewNeeded once and is not applied yet.
            manager.SetAdminPolicyAndApplyNonConfirmableRules(new Policy(adminFolderRules.GetPolicyRules().Concat<PolicyRule>(new[] { new EnforcePolicyRule(PolicyRuleType.Folder, false) })), 7);

            Assert.True(manager.NeedPolicyReview);
            Assert.Equal(1, reviewNeeded);
            Assert.Empty(appliers.AppliedFolderLists);

            // Saving the reviewed rules ends the review and applies them once, leaving only
            // "documents" from the three folders.
            manager.SaveAndApplyFolderPolicy(adminFolderRules, wasAdminPolicyReviewed: true);

            Assert.False(manager.NeedPolicyReview);
            Assert.Equal(1, reviewDone);
            Assert.Equal(new[] { "documents" }, appliers.AppliedFolderLists.Single());

            // A new repository and manager on the same folder must read back the effective folder
            // rules, revision 7 and the finished review.
            var restarted = StartManager();
            Assert.Equal(adminFolderRules, restarted.GetPolicy(PolicyType.Effective).GetFolderRuleSetCopy());
            Assert.Equal(7, restarted.AdminPolicyRevision);
            Assert.False(restarted.NeedPolicyReview);
        }

        [Fact]
        public void EnforcedAdminFolderRules_CannotBeOverridden()
        {
            var manager = StartManager();
            manager.SetAdminPolicyAndApplyNonConfirmableRules(new Policy(new FolderPolicyRule("documents", true), new EnforcePolicyRule(PolicyRuleType.Folder, true)), 1);

            // With folder rules enforced, saving other folder rules throws, and nothing reaches
            // the applier.
            Assert.Throws<InvalidOperationException>(() => manager.SaveAndApplyFolderPolicy(new FolderPolicyRuleSet(new FolderPolicyRule("music", true)), true));
            Assert.Empty(appliers.AppliedFolderLists);
        }

        [Fact]
        public void AdminPolicyRevision_IsKeptAfterRestart_WhenTheEffectivePolicyDoesNotChange()
        {
            var manager = StartManager();
            var adminPolicy = new Policy(new FolderPolicyRule("documents", true), new EnforcePolicyRule(PolicyRuleType.Folder, false));
            manager.SetAdminPolicyAndApplyNonConfirmableRules(adminPolicy, 7);

            // The same policy sent again at revision 8 does not change the effective policy. The
            // newer revision must still be stored and read by the next manager.
            manager.SetAdminPolicyAndApplyNonConfirmableRules(adminPolicy, 8);

            Assert.Equal(8, StartManager().AdminPolicyRevision);
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private PolicyManager StartManager()
        {
            var repository = new PolicyRepository(new DbConnectionFactory(), configurationManager);
            repository.Start();
            // Any call to the applied-policy provider factory throws, so these tests pass only
            // while the manager never asks it for a provider.
            var manager = new PolicyManager(repository, appliers, new NoAppliedPolicyProviderFactory());
            manager.Start();
            return manager;
        }

        /// <summary>Applies a folder rule set to a list of top-level folder names: the synced ones stay in the list.</summary>
        private sealed class FolderListApplierFactory : IPolicyRuleSetApplierFactory
        {
            /// <summary>
            /// One entry per applied folder rule set: the top-level folder names it syncs, in the
            /// order of TopLevelFolders.
            /// </summary>
            public readonly List<string[]> AppliedFolderLists = new List<string[]>();

            public IPolicyRuleSetApplier<T> CreatePolicyRuleSetApplier<T>() where T : PolicyRule
            {
                // Folder rules get a new FolderListApplier on each call, and every other rule type
                // gets one that does nothing. The cast through object is needed because
                // FolderListApplier cannot be converted straight to IPolicyRuleSetApplier<T> for
                // an open T.
                return typeof(T) == typeof(FolderPolicyRule) ? (IPolicyRuleSetApplier<T>)(object)new FolderListApplier(this) : new NoApplier<T>();
            }

            private sealed class FolderListApplier : PolicyRuleSetApplierBase<FolderPolicyRule>
            {
                private static readonly string[] TopLevelFolders = { "documents", "downloads", "music" };
                private readonly FolderListApplierFactory owner;
                private IRuleSet<FolderPolicyRule> newRuleSet;

                public FolderListApplier(FolderListApplierFactory owner)
                {
                    this.owner = owner;
                }

                /// <summary>
                /// Reads the rule set kept by the last validation in this applier, so it relies on
                /// validation coming first.
                /// </summary>
                protected override void ApplyPolicyRuleSetInternal()
                {
                    var rules = new FolderPolicyRuleSet(newRuleSet.GetPolicyRules());
                    owner.AppliedFolderLists.Add(TopLevelFolders.Where(rules.IsFolderSynced).ToArray());
                }

                protected override void ValidatePolicyRuleSetChangeInternal(IRuleSet<FolderPolicyRule> oldPolicyRuleSet, IRuleSet<FolderPolicyRule> newPolicyRuleSet)
                {
                    // Only keeps the new rule set for the apply step. Nothing is rejected here.
                    newRuleSet = newPolicyRuleSet;
                }

                protected override void LockResources()
                {
                }

                protected override void UnlockResources()
                {
                }
            }

            private sealed class NoApplier<T> : PolicyRuleSetApplierBase<T> where T : PolicyRule
            {
                protected override void ApplyPolicyRuleSetInternal()
                {
                }

                protected override void ValidatePolicyRuleSetChangeInternal(IRuleSet<T> oldPolicyRuleSet, IRuleSet<T> newPolicyRuleSet)
                {
                }

                protected override void LockResources()
                {
                }

                protected override void UnlockResources()
                {
                }
            }
        }

        /// <summary>
        /// Any request for an applied-policy provider throws NotSupportedException.
        /// </summary>
        private sealed class NoAppliedPolicyProviderFactory : IAppliedPolicyProviderFactory
        {
            public IAppliedPolicyProvider<T> GetAppliedPolicyProvider<T>() where T : PolicyRule
            {
                throw new NotSupportedException();
            }
        }
    }
}
