/*
 * Base of item keys: a non-null path plus an entry type, with value equality that also requires
 * the same concrete key type. The public GetParentKey calls the protected GetParentItemKey.
 * Derived keys override that method to reach their own typed GetParentKey, so a caller holding the
 * base type still gets the right parent.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    public abstract class ItemKeyBase<TPath> : IEquatable<ItemKeyBase<TPath>> where TPath : Path
    {
        protected ItemKeyBase(TPath path, FileSystemEntryType type)
        {
            // Path must not be null, because Equals and GetHashCode use it without a null check.
            Guard.NotNull(path, "path");

            Path = path;
            Type = type;
        }

        public TPath Path { get; private set; }

        public FileSystemEntryType Type { get; private set; }

        /// <summary>Returns the key of the parent folder, or <c>null</c> at the top.</summary>
        public virtual ItemKeyBase<TPath> GetParentKey()
        {
            return GetParentItemKey();
        }

        /// <summary>Lets a key type whose own <c>GetParentKey</c> returns its own type serve the base one.</summary>
        protected virtual ItemKeyBase<TPath> GetParentItemKey()
        {
            // A key type that does not override this method has no parent.
            return null;
        }

        public static bool operator ==(ItemKeyBase<TPath> left, ItemKeyBase<TPath> right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ItemKeyBase<TPath> left, ItemKeyBase<TPath> right)
        {
            return !Equals(left, right);
        }

        public bool Equals(ItemKeyBase<TPath> other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // Keys of different derived types are never equal, even when they have the same path
            // and entry type.
            return other.GetType() == GetType() && Path.Equals(other.Path) && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ItemKeyBase<TPath>);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply wrap instead of throwing under checked builds; 397
                // spreads the path hash before the XOR with the type.
                return (Path.GetHashCode() * 397) ^ (int)Type;
            }
        }

        public override string ToString() => $"Path: '{Path}', Type: {Type}";
    }
}
