/*
 * Keys an item by its effective server path and entry type on the shared key base, and yields its
 * containing folder's key so callers can walk up to the root.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    public class EffectiveServerPathItemKey : ItemKeyBase<ServerPath>, IEquatable<EffectiveServerPathItemKey>
    {
        public EffectiveServerPathItemKey(ServerPath effectiveServerPath, FileSystemEntryType type) : base(effectiveServerPath, type)
        {
        }

        public override ItemKeyBase<ServerPath> GetParentKey()
        {
            // The root has no parent, so the walk ends with null.
            if (Path.Parent == null)
            {
                return null;
            }

            return new EffectiveServerPathItemKey(Path.Parent, FileSystemEntryType.Folder);
        }

        public bool Equals(EffectiveServerPathItemKey other)
        {
            return base.Equals(other);
        }

        public override string ToString() => $"ESP. {base.ToString()}";
    }
}
