/*
 * Records sync issues and removes them again when items sync, are deleted, or change state. All
 * stored issues sit behind one lock. The attribute on each issue type decides where an issue goes.
 * Types marked HasAffectedItem go into the combined path container, and the rest go into a flat
 * list. Issues without an affected item are removed only through
 * ReportFixForIssueWithoutAffectedItem, and only for OneTime categories.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Application.Impl.SyncIssues.Containers;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.SyncIssues;

namespace Sync.Desktop.Core.Application.Impl.SyncIssues
{
    public class SyncIssuesTrackingService : Service, ISyncIssuesTrackingService
    {
        public void ReportSyncIssue(SyncIssueTypes type)
        {
            // The category is looked up from the type's attribute before the issue info is built.
            ReportSyncIssue(new SyncIssueInfo(type, GetSyncIssueCategory(type)));
        }

        public void ReportSyncIssue(SyncIssueTypes type, AffectedItemInfo affectedItemInfo)
        {
            ReportSyncIssue(new SyncIssueInfo(type, GetSyncIssueCategory(type), affectedItemInfo));
        }

        public void ReportSuccesOnSyncOperation(SyncOperationSuccessInfo successInfo)
        {
            Guard.NotNull(successInfo, "successInfo");

            // The message is logged only when some container reports that it actually removed an
            // issue.
            lock (syncRoot)
              if (issuesWithAffectedItems.TryRemoveSyncIssueInfoOnSyncOperationSuccess(successInfo))
                {
                    Logger.Info("Sync operation succeeded. Removing issue of type {0} for item {1}",
                        successInfo.IssueTypePossiblyFixed, successInfo.AffectedItemInfo);
                }
        }

        public void ReportPolicyAcceptanceFailure(CouldNotCreateMappingReason reason, string localPath, TopLevelFoldersName topLevelFoldersName)
        {
            // This issue is built without calling GetSyncIssueCategory here. It still passes
            // through the same checks and routing as every other report.
            ReportSyncIssue(new PolicyAcceptanceFailureInfo(reason, topLevelFoldersName, localPath));
        }

        public IEnumerable<SyncIssueInfo> GetSyncIssues()
        {
            // A new list is filled under the lock, so callers can enumerate it after the lock is
            // released. Issues with affected items come first.
            lock (syncRoot)
            {
                var result = new List<SyncIssueInfo>();

                result.AddRange(issuesWithAffectedItems.GetStoredIssues());
                result.AddRange(issuesWithoutAffectedItems);

                return result;
            }
        }

        public void RemoveIssuesForDeletedItem(AffectedItemInfo affectedItemInfo)
        {
            Guard.NotNull(affectedItemInfo, "affectedItemInfo");

            lock (syncRoot)
            {
                // Removes issues for this item only; its descendants are left alone. Compare
                // RemoveIssuesForPathAndChildren.
                issuesWithAffectedItems.TryRemoveIssuesForItem(affectedItemInfo);
            }
        }

        public void RemoveIssuesForPathAndChildren(AffectedItemInfo affectedItemInfo)
        {
            Guard.NotNull(affectedItemInfo, "affectedItemInfo");

            lock (syncRoot)
            {
                // Also clears issues recorded for items beneath this one, as each container
                // defines descendants.
                issuesWithAffectedItems.TryRemoveIssueForItemAndDescendants(affectedItemInfo);
            }
        }

        public void ReportFixForIssueWithoutAffectedItem(SyncIssueTypes type)
        {
            var issueCategoryAttribute = SyncIssueCategoryHelper.GetAttributeForSyncIssueType(type);

            // Asking to fix an issue type that needs an item, without giving the item, is
            // rejected.
            if (issueCategoryAttribute.HasAffectedItem)
                throw new ArgumentException("Affected item info is not provided");

            // For categories other than OneTime the call does nothing. For OneTime, every stored
            // issue of this type is removed, duplicates included.
            if (issueCategoryAttribute.Category == SyncIssueCategory.OneTime)
            {
                lock (syncRoot)
                {
                    issuesWithoutAffectedItems.RemoveAll(x => x.IssueType == type);
                }
            }
        }

        public void ReportItemPassedToSyncedState(AffectedItemInfo affectedItemInfo)
        {
            Guard.NotNull(affectedItemInfo, "affectedItemInfo");

            lock (syncRoot)
            {
                // Both the synced state and the does-need-sync state trigger the same
                // repeated-issue removal, with cleanup left at its default of true.
                issuesWithAffectedItems.TryRemoveRepeatedIssuesForItem(affectedItemInfo);
            }
        }

        public void ReportItemPassedToDoesNeedSyncState(AffectedItemInfo affectedItemInfo)
        {
            Guard.NotNull(affectedItemInfo, "affectedItemInfo");

            lock (syncRoot)
            {
                issuesWithAffectedItems.TryRemoveRepeatedIssuesForItem(affectedItemInfo);
            }
        }

        private static SyncIssueCategory GetSyncIssueCategory(SyncIssueTypes type)
        {
            var issueCategoryAttribute = SyncIssueCategoryHelper.GetAttributeForSyncIssueType(type);

            return issueCategoryAttribute.Category;
        }

        /// <summary>
        /// Logs the report before taking the lock. It then checks that having an affected item
        /// matches the type's HasAffectedItem flag, and throws ArgumentException in both mismatch
        /// directions after logging an error.
        /// </summary>
        private void ReportSyncIssue(SyncIssueInfo issueInfo)
        {
            if (issueInfo.AffectedItem != null)
                Logger.Info("Issue of type {0} of category {1} reported for item {2}",
                    issueInfo.IssueType, issueInfo.IssueCategory,issueInfo.AffectedItem);
            else
                Logger.Info("Issue of type {0} of category {1} reported",
                    issueInfo.IssueType, issueInfo.IssueCategory);


            lock (syncRoot)
            {
                if (SyncIssueCategoryHelper.GetAttributeForSyncIssueType(issueInfo.IssueType).HasAffectedItem)
                {
                    if (issueInfo.AffectedItem == null)
                    {
                        Logger.Error("Issue of type {0} should provide affected item info", issueInfo.IssueType);
                        throw new ArgumentException("Affected item info not provided");
                    }
                    issuesWithAffectedItems.ReportSyncIssue(issueInfo);
                }
                else
                {
                    if (issueInfo.AffectedItem != null)
                    {
                        Logger.Error("Issue of type {0} should not have affected item", issueInfo.IssueType);
                        throw new ArgumentException("Affected item info should not be provided");
                    }
                    // No duplicate check is made, so reporting the same item-less type twice
                    // stores two entries.
                    issuesWithoutAffectedItems.Add(issueInfo);
                }
            }
        }

        /// <summary>
        /// Guards both issue stores. Every public method that reads or changes them takes this
        /// lock.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Receives only issues whose type is marked HasAffectedItem.
        /// </summary>
        private readonly ISyncIssuesContainer issuesWithAffectedItems = new SyncIssuesContainer();
        /// <summary>
        /// Holds issues whose type is not marked HasAffectedItem, in the order they were reported.
        /// </summary>
        private readonly List<SyncIssueInfo> issuesWithoutAffectedItems = new List<SyncIssueInfo>();
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
