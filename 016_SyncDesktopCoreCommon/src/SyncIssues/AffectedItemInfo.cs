/*
 * Names the item a sync issue concerns by local path, server path or both, with value equality so
 * that equal paths give equal items, which lets it serve as a set or dictionary key.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Common.SyncIssues
{
    /// <summary>
    /// The item a sync issue is about: its local path, its server path, or both. Compared by value.
    /// </summary>
    public class AffectedItemInfo
    {
        /// <summary>
        /// Leaves ServerPath null, for an item known only locally.
        /// </summary>
        public AffectedItemInfo(LocalPath localPath)
            : this(localPath, null)
        {
        }

        public AffectedItemInfo(LocalPath localPath, ServerPath serverPath)
        {
            LocalPath = localPath;
            ServerPath = serverPath;
        }

        public LocalPath LocalPath { get; }

        public ServerPath ServerPath { get; }

        public override bool Equals(object obj)
        {
            var other = obj as AffectedItemInfo;

            return other != null && Equals(LocalPath, other.LocalPath) && Equals(ServerPath, other.ServerPath);
        }

        public override int GetHashCode()
        {
            // A null path hashes as 0, matching Equals, which treats two null paths as equal.
            return ((LocalPath?.GetHashCode() ?? 0) * 397) ^ (ServerPath?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return string.Format("LocalPath: '{0}', ServerPath: '{1}'", LocalPath, ServerPath);
        }
    }
}
