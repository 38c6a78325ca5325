/*
 * Carries the path mapping, effective server path and entry type of one item that can be synced.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    public class SyncableItem
    {
        public SyncableItem(PathMapping pathMapping, ServerPath effectiveServerPath, FileSystemEntryType itemType)
        {
            // Both paths are checked for null only here; the public setters accept any value
            // afterwards, so the non-null rule holds only at construction.
            Guard.NotNull(pathMapping, "pathMapping");
            Guard.NotNull(effectiveServerPath, "effectiveServerPath");

            PathMapping = pathMapping;
            EffectiveServerPath = effectiveServerPath;
            ItemType = itemType;
        }

        public PathMapping PathMapping { get; set; }

        public ServerPath EffectiveServerPath { get; set; }

        public FileSystemEntryType ItemType { get; set; }
    }
}
