/*
 * Keeps sync issues for items known only by a local path, keyed by that LocalPath. Ancestry
 * questions are answered by LocalPath's own descendant checks.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.SyncIssues;

namespace Sync.Desktop.Core.Application.Impl.SyncIssues.Containers
{
    public class IssuesByLocalPathContainer : SyncIssuesByKeyContainer<LocalPath>
    {
        protected override bool ShouldTrackIssue(AffectedItemInfo itemInfo)
        {
            // Requiring ServerPath to be null makes this rule exclude every item that the mapping
            // container or the server-path container admits.
            return itemInfo.LocalPath != null && itemInfo.ServerPath == null;
        }

        protected override LocalPath GetKey(AffectedItemInfo issue)
        {
            return issue.LocalPath;
        }

        protected override bool IsDescendant(LocalPath ancestor, LocalPath descendant)
        {
            return descendant.IsDescendant(ancestor);
        }

        protected override bool IsDescendantOrEqual(LocalPath ancestor, LocalPath descendant)
        {
            return descendant.IsDescendantOrEqual(ancestor);
        }
    }
}
