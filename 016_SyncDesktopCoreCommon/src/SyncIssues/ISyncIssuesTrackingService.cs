/*
 * Receives sync issue reports, by type alone or with an AffectedItemInfo, plus success,
 * state-change and removal notices for items and paths, and exposes the collected issues through
 * GetSyncIssues. ReportFixForIssueWithoutAffectedItem takes only a type, as the type-only
 * ReportSyncIssue does. Policy acceptance failures have their own method, which takes a reason, a
 * path and folder names.
 */
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Common.SyncIssues
{
    public interface ISyncIssuesTrackingService
    {
        void ReportSyncIssue(SyncIssueTypes type);

        void ReportSyncIssue(SyncIssueTypes type, AffectedItemInfo affectedItemInfo);

        void ReportSuccesOnSyncOperation(SyncOperationSuccessInfo successInfo);

        void ReportPolicyAcceptanceFailure(CouldNotCreateMappingReason reason, string localPath,
            TopLevelFoldersName topLevelFoldersName);

        IEnumerable<SyncIssueInfo> GetSyncIssues();

        void RemoveIssuesForDeletedItem(AffectedItemInfo affectedItemInfo);

        void RemoveIssuesForPathAndChildren(AffectedItemInfo affectedItemInfo);

        void ReportFixForIssueWithoutAffectedItem(SyncIssueTypes type);

        void ReportItemPassedToSyncedState(AffectedItemInfo affectedItemInfo);

        void ReportItemPassedToDoesNeedSyncState(AffectedItemInfo affectedItemInfo);
    }
}
