/*
 * Key of a server item that adds the file space path. Equality and the hash include the file
 * space, and the parent walk stops at the file space root.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    public class ServerItemKey : ItemKeyBase<ServerPath>, IEquatable<ServerItemKey>
    {
        public ServerItemKey(ServerPath path, ServerPath fileSpacePath, FileSystemEntryType type) : base(path, type)
        {
            // FileSpacePath is needed because Equals, GetHashCode and GetParentKey use it without
            // a null check.
            Guard.NotNull(fileSpacePath, "fileSpacePath");

            FileSpacePath = fileSpacePath;
        }

        public ServerPath FileSpacePath { get; private set; }

        protected override ItemKeyBase<ServerPath> GetParentItemKey()
        {
            return GetParentKey();
        }

        public new ServerItemKey GetParentKey()
        {
            // With file space /fs, the key /fs/a/b gives /fs/a, then /fs, and then null.
            if (Path.Parent == null || Path == FileSpacePath)
            {
                return null;
            }

            return new ServerItemKey(Path.Parent, FileSpacePath, FileSystemEntryType.Folder);
        }

        public bool Equals(ServerItemKey other)
        {
            // The base check covers the key type, path and entry type; the file space must then
            // match too.
            return base.Equals(other) && FileSpacePath.Equals(other.FileSpacePath);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ServerItemKey);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the base hash with the file space, so keys that differ only by file space
                // usually hash apart.
                return (base.GetHashCode() * 397) ^ FileSpacePath.GetHashCode();
            }
        }

        public override string ToString() => $"S. {base.ToString()}, FileSpacePath: '{FileSpacePath}'";
    }
}
