/*
 * Turns a change in folder policy rules into mapping changes on the item manager. Validation wraps
 * the old and new rule sets, stores them, and for each transform rule that would change current
 * mappings resolves its top-level folder, checks a local location exists and asks the mapping
 * validator whether creation or removal is allowed, reporting failures and throwing. Applying
 * reads the stored sets, so it must follow validation, and adds a mapping or marks one for removal
 * per rule. LockResources takes an exclusive item manager lock that UnlockResources releases.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies.Rules;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Policies.Impl;

#endregion

namespace Sync.Desktop.Core.Items.Impl.Services
{
    public class FolderPolicyRuleSetApplier : PolicyRuleSetApplierBase<FolderPolicyRule>
    {
        #region Class Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Looks up a top-level folder by its string value, matching a rule's relative path without
        /// regard to case; filled once in the static constructor.
        /// </summary>
        private static readonly Dictionary<string, TopLevelFoldersName> TopLevelFolderNameByStringValue;

        private readonly IItemManager itemManager;
        private readonly IMappingValidator mappingValidator;
        private readonly ITopLevelFolderResolver topLevelFolderResolver;
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

        /// <summary>
        /// Lock handle from LockResources, released by UnlockResources; unlocking before locking
        /// fails on the null field.
        /// </summary>
        private IDisposable itemManagerLock;
        /// <summary>
        /// Set by validation and read by ApplyPolicyRuleSetInternal, so validation must run first
        /// for the same change.
        /// </summary>
        private FolderPolicyRuleSet oldFolderPolicyRuleSet;
        private FolderPolicyRuleSet newFolderPolicyRuleSet;

        #endregion

        #region Constructors

        static FolderPolicyRuleSetApplier()
        {
            TopLevelFolderNameByStringValue = new Dictionary<string, TopLevelFoldersName>(StringComparer.InvariantCultureIgnoreCase);
            // Distinct drops repeats that Enum.GetValues yields for members sharing one number, so
            // such a member isn't added twice.
            foreach (TopLevelFoldersName topLevelFolderName in Enum.GetValues(typeof(TopLevelFoldersName)).Cast<TopLevelFoldersName>().Distinct())
            {
                var value = topLevelFolderName.GetStringValue();

                // Note: skipping Linked Accounts as Linked Accounts are not supported in new policy versions
                if (topLevelFolderName == TopLevelFoldersName.LinkedAccounts)
                {
                    continue;
                }

                TopLevelFolderNameByStringValue.Add(value, topLevelFolderName);
            }
        }

        public FolderPolicyRuleSetApplier(ITopLevelFolderResolver topLevelFolderResolver,
            IMappingValidator mappingValidator,
            IItemManager itemManager,
            ISyncIssuesTrackingService syncIssuesTrackingService)
        {
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(mappingValidator, "mappingValidator");
            Guard.NotNull(topLevelFolderResolver, "topLevelFolderResolver");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");

            this.topLevelFolderResolver = topLevelFolderResolver;
            this.mappingValidator = mappingValidator;
            this.itemManager = itemManager;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
        }

        #endregion

        #region Base Class Overrides

        protected override void ApplyPolicyRuleSetInternal()
        {
            // Rebuilds the transform from the stored sets, giving the same rule list that
            // validation checked.
            var policyFolderRulesForApplying = oldFolderPolicyRuleSet.GetTransformTo(newFolderPolicyRuleSet).GetPolicyRules();

            foreach (var changePolicyFolderRule in policyFolderRulesForApplying)
            {
                // ShouldApplyRule is false both when mappings already match the rule and when its
                // path names no known top-level folder, so both cases are skipped here.
                if (!ShouldApplyRule(changePolicyFolderRule))
                {
                    Logger.Info("{0} rule is already applied no need to reapply.", changePolicyFolderRule);
                    continue;
                }

                //Note: going throw top level folders list to apply rules
                TopLevelFoldersName topLevelFoldersName;
                if (!TopLevelFolderNameByStringValue.TryGetValue(changePolicyFolderRule.RelativePath, out topLevelFoldersName))
                {
                    Logger.Warn("Can't apply policy for folder '{0}'. No corresponding TopFolder found.", changePolicyFolderRule);
                    continue;
                }

                // One mapping change per rule, made in list order.
                ApplyChangedFolderPolicy(topLevelFoldersName, changePolicyFolderRule);
            }
        }

        /// <summary>
        /// Stores both rule sets for the later apply step, then stops at the first rule that fails,
        /// leaving the rules after it unchecked.
        /// </summary>
        protected override void ValidatePolicyRuleSetChangeInternal(IRuleSet<FolderPolicyRule> oldPolicyRuleSet, IRuleSet<FolderPolicyRule> newPolicyRuleSet)
        {
            Logger.Info("Validating policy apply possibility");

            // Wrapped as FolderPolicyRuleSet so GetTransformTo can compute the rules needed to
            // move from the old set to the new one.
            oldFolderPolicyRuleSet = new FolderPolicyRuleSet(oldPolicyRuleSet.GetPolicyRules());
            newFolderPolicyRuleSet = new FolderPolicyRuleSet(newPolicyRuleSet.GetPolicyRules());

            var policyFolderRulesForApplying = oldFolderPolicyRuleSet.GetTransformTo(newFolderPolicyRuleSet).GetPolicyRules();
            foreach (var changePolicyFolderRule in policyFolderRulesForApplying)
            {
                if (!ShouldApplyRule(changePolicyFolderRule))
                {
                    Logger.Info("{0} rule is already applied no need to validate.", changePolicyFolderRule);
                    continue;
                }

                //Note: going throw top level folders list to validate rules
                TopLevelFoldersName topLevelFoldersName;
                if (!TopLevelFolderNameByStringValue.TryGetValue(changePolicyFolderRule.RelativePath, out topLevelFoldersName))
                {
                    Logger.Warn("Can't validate policy for folder '{0}'. No corresponding TopFolder found.", changePolicyFolderRule);
                    throw new ArgumentException(string.Format("Can't validate policy for folder '{0}'. No corresponding TopFolder found.", changePolicyFolderRule));
                }

                LocalPath localPath = topLevelFolderResolver.GetTopLevelFolderLocalPath(topLevelFoldersName);
                ServerPath serverPath = topLevelFolderResolver.GetToplevelFolderServerPath(topLevelFoldersName);

                // A null local path means the folder's location wasn't detected; the issue is
                // reported with the unvalidated path before throwing.
                if (localPath == null)
                {
                    syncIssuesTrackingService.ReportPolicyAcceptanceFailure(CouldNotCreateMappingReason.LocationNotDetected,
                                                                            topLevelFolderResolver.GetUnvalidatedTopLevelFolderLocalPath(
                                                                                topLevelFoldersName),
                                                                            topLevelFoldersName);

                    throw new CouldNotCreateMappingException(CouldNotCreateMappingReason.LocationNotDetected,
                                                             topLevelFolderResolver.GetTopLevelFolderDisplayName(
                                                                 topLevelFoldersName),
                        topLevelFolderResolver.GetUnvalidatedTopLevelFolderLocalPath(
                            topLevelFoldersName));
                }

                MappingValidationResult mappingValidationResult;
                // A synced rule needs a mapping from the local to the server path; an unsynced one
                // needs the server path's mapping removed.
                if (changePolicyFolderRule.IsSynced)
                {
                    mappingValidationResult = mappingValidator.ValidateMappingCreation(localPath, serverPath);
                }
                else
                {
                    mappingValidationResult = mappingValidator.ValidateMappingRemoval(serverPath);
                }

                if (!mappingValidationResult.IsSuccessful)
                {
                    // Only CouldNotCreateMappingException carries a reason that can be reported;
                    // other validation errors are thrown without a report.
                    var exception = mappingValidationResult.ValidationError as CouldNotCreateMappingException;
                    if (exception != null)
                    {
                        syncIssuesTrackingService.ReportPolicyAcceptanceFailure(exception.Reason, (string)localPath, topLevelFoldersName);
                    }

                    Logger.Warn("Mapping validation failed");
                    throw mappingValidationResult.ValidationError;
                }
            }
        }

        #endregion

        /// <summary>
        /// Decides whether a rule would change the current mappings. Example: a synced rule whose
        /// folder's server path has no mapping gives true, and false once such a mapping exists; an
        /// unsynced rule gives true only while that mapping exists.
        /// </summary>
        protected bool ShouldApplyRule(FolderPolicyRule policyRule)
        {
            // Reads the mappings on every call, so the answer reflects changes made by earlier
            // rules in the same pass.
            var currentMappings = itemManager.GetMappings();
            
            TopLevelFoldersName topLevelFoldersName;
            if (!TopLevelFolderNameByStringValue.TryGetValue(policyRule.RelativePath, out topLevelFoldersName))
            {
                Logger.Warn("Can't apply policy for folder '{0}'. No corresponding TopFolder found.", policyRule);
                return false;
            }

            var serverPath = topLevelFolderResolver.GetToplevelFolderServerPath(topLevelFoldersName);

            //Note: policy is applied if we need to create mapping and there is no mapping, or we need to remove mapping and there is such
            if (policyRule.IsSynced)
            {
                return !currentMappings.Any(m => m.ServerPath == serverPath);
            }
            else
            {   
                return currentMappings.Any(m => m.ServerPath == serverPath);
            }
        }

        protected override void LockResources()
        {
            // Exclusive so no other holder of the item manager lock works on items while rules are
            // validated or applied.
            itemManagerLock = itemManager.AcquireLock(Common.Threading.LockMode.Exclusive);
        }

        protected override void UnlockResources()
        {
            itemManagerLock.Dispose();
        }

        #region Implementation

        private void ApplyChangedFolderPolicy(TopLevelFoldersName topLevelFoldersName, FolderPolicyRule changePolicyFolderRule)
        {
            var localPath = topLevelFolderResolver.GetTopLevelFolderLocalPath(topLevelFoldersName);
            var serverPath = topLevelFolderResolver.GetToplevelFolderServerPath(topLevelFoldersName);

            if (changePolicyFolderRule.IsSynced)
            {
                Logger.Debug("Applying policy folder rule. Creating mapping: LocalPath={0}, ServerPath={1}", localPath, serverPath);
                itemManager.AddMapping(localPath, serverPath);
            }
            else
            {
                // The SyncFolder mapping is never removed by policy; other folders are only marked
                // for removal, which needs the item manager to also implement IMappingManager or
                // the cast throws.
                if (topLevelFoldersName != TopLevelFoldersName.SyncFolder)
                {
                    ((IMappingManager)itemManager).MarkMappingForRemoval(serverPath);
                }
                else
                {
                    Logger.Debug("Skip removing mapping for SyncFolder.");
                }
            }
        }

        #endregion
    }
}
