/*
 * A contract for a sync-issue store. It reports an issue, lists all stored issues, and removes
 * them by item, by item and descendants, by repeated category, or after a successful sync
 * operation, which returns a bool.
 */
using System.Collections.Generic;
using Sync.Desktop.Core.Common.SyncIssues;

namespace Sync.Desktop.Core.Application.Impl.SyncIssues
{
    public interface ISyncIssuesContainer
    {
        void ReportSyncIssue(SyncIssueInfo issue);

        List<SyncIssueInfo> GetStoredIssues();

        void TryRemoveIssuesForItem(AffectedItemInfo itemInfo);

        void TryRemoveIssueForItemAndDescendants(AffectedItemInfo itemInfo);

        void TryRemoveRepeatedIssuesForItem(AffectedItemInfo itemInfo, bool cleanup = true);

        bool TryRemoveSyncIssueInfoOnSyncOperationSuccess(SyncOperationSuccessInfo successInfo);
    }
}
