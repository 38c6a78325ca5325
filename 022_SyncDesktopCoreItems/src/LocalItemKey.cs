/*
 * Key of a local item. Its parent is a folder key for the parent path, or null once the path has
 * no parent.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    public class LocalItemKey : ItemKeyBase<LocalPath>, IEquatable<LocalItemKey>
    {
        public LocalItemKey(LocalPath path, FileSystemEntryType type) : base(path, type)
        {
        }

        protected override ItemKeyBase<LocalPath> GetParentItemKey()
        {
            // Calls the typed GetParentKey, which hides the base one, so a base-typed caller also
            // gets a LocalItemKey.
            return GetParentKey();
        }

        public new LocalItemKey GetParentKey()
        {
            if (Path.Parent == null)
            {
                return null;
            }

            // A parent is always a folder, whatever this key's own type is.
            return new LocalItemKey(Path.Parent, FileSystemEntryType.Folder);
        }

        public bool Equals(LocalItemKey other)
        {
            return base.Equals(other);
        }

        public override string ToString() => $"L. {base.ToString()}";
    }
}
