/*
 * Keeps sync issues for items known only by a server path, keyed by that ServerPath. Ancestry
 * questions are answered by ServerPath's own descendant checks.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.SyncIssues;

namespace Sync.Desktop.Core.Application.Impl.SyncIssues.Containers
{
    public class IssuesByServerPathContainer : SyncIssuesByKeyContainer<ServerPath>
    {
        protected override bool ShouldTrackIssue(AffectedItemInfo itemInfo)
        {
            // Requiring LocalPath to be null makes this rule exclude every item that the mapping
            // container or the local-path container admits.
            return itemInfo.ServerPath != null && itemInfo.LocalPath == null;
        }

        protected override ServerPath GetKey(AffectedItemInfo issue)
        {
            return issue.ServerPath;
        }

        protected override bool IsDescendant(ServerPath ancestor, ServerPath descendant)
        {
            return descendant.IsDescendant(ancestor);
        }

        protected override bool IsDescendantOrEqual(ServerPath ancestor, ServerPath descendant)
        {
            return descendant.IsDescendantOrEqual(ancestor);
        }
    }
}
