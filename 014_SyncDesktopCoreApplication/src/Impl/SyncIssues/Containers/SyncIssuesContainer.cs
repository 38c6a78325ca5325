/*
 * Presents three path-keyed containers to callers as one issue store. Every report and removal is
 * forwarded to each container in list order. Their ShouldTrackIssue rules split items by which of
 * LocalPath and ServerPath are set, so at most one of them accepts a given item.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Desktop.Core.Common.SyncIssues;

namespace Sync.Desktop.Core.Application.Impl.SyncIssues.Containers
{
    public class SyncIssuesContainer : ISyncIssuesContainer
    {
        public void ReportSyncIssue(SyncIssueInfo issue)
        {
            containers.ForEach(c => c.ReportSyncIssue(issue));
        }

        public List<SyncIssueInfo> GetStoredIssues()
        {
            // Stored issues are concatenated in list order: mapping issues first, then local-only
            // issues, then server-only issues.
            return containers.SelectMany(c => c.GetStoredIssues()).ToList();
        }

        public void TryRemoveIssuesForItem(AffectedItemInfo itemInfo)
        {
            containers.ForEach(c => c.TryRemoveIssuesForItem(itemInfo));
        }

        public void TryRemoveIssueForItemAndDescendants(AffectedItemInfo itemInfo)
        {
            containers.ForEach(c => c.TryRemoveIssueForItemAndDescendants(itemInfo));
        }

        public void TryRemoveRepeatedIssuesForItem(AffectedItemInfo itemInfo, bool cleanup = true)
        {
            containers.ForEach(c => c.TryRemoveRepeatedIssuesForItem(itemInfo, cleanup));
        }

        public bool TryRemoveSyncIssueInfoOnSyncOperationSuccess(SyncOperationSuccessInfo successInfo)
        {
            bool wasRemoved = false;
            // Every container is asked, even after one has already removed something. The |= keeps
            // the result true if any container removed an issue, so false, true, false gives true.
            containers.ForEach(container =>
            {
                bool removedFromContainer = container.TryRemoveSyncIssueInfoOnSyncOperationSuccess(successInfo);
                wasRemoved |= removedFromContainer;
            });
            return wasRemoved;
        }
        /// <summary>
        /// The list order fixes both the order in which calls are forwarded and the order of the
        /// issues that GetStoredIssues returns.
        /// </summary>
        private readonly List<ISyncIssuesContainer> containers = new List<ISyncIssuesContainer>()
        {
            new IssueByPathMappingContainer(),
            new IssuesByLocalPathContainer(),
            new IssuesByServerPathContainer()
        };
    }
}
