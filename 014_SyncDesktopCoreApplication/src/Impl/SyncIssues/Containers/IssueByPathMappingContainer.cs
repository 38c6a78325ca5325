/*
 * Keeps sync issues for items that have both a local and a server path, keyed by the whole
 * AffectedItemInfo. Ancestry between two keys is judged only by their server paths, so removals
 * that cover descendants follow the server-side tree.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.SyncIssues;

namespace Sync.Desktop.Core.Application.Impl.SyncIssues.Containers
{
    public class IssueByPathMappingContainer : SyncIssuesByKeyContainer<AffectedItemInfo>
    {
        protected override bool ShouldTrackIssue(AffectedItemInfo itemInfo)
        {
            return itemInfo.LocalPath != null && itemInfo.ServerPath != null;
        }

        protected override AffectedItemInfo GetKey(AffectedItemInfo issue)
        {
            return issue;
        }

        protected override bool IsDescendant(AffectedItemInfo ancestor, AffectedItemInfo descendant)
        {
            // Only the server paths are compared here; the local paths of the two items play no
            // part in the ancestry check.
            return GetPath(descendant).IsDescendant(GetPath(ancestor));
        }

        protected override bool IsDescendantOrEqual(AffectedItemInfo ancestor, AffectedItemInfo descendant)
        {
            return GetPath(descendant).IsDescendantOrEqual(GetPath(ancestor));
        }

        private ServerPath GetPath(AffectedItemInfo info)
        {
            return info.ServerPath;
        }
    }
}
