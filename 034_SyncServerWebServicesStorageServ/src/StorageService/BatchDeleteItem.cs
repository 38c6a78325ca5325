/*
 * Defines BatchDeleteItem, an immutable value naming one entry to delete in a batch: its path, its
 * entry type and an optional hash. Equality is by value over all three fields, and == and != route
 * through Object.Equals, so equal items can be matched in sets and dictionaries. When the
 * hash-less constructor is used, Hash stays null. Equality and the hash code both treat that null
 * as a value of its own, so an item with a hash never equals the same path without one.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.Common;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    /// <summary>
    /// Represents a request for batch delete items.
    /// An item may carry a FileHash that serves as if-match guard. This ensures that a file wasn't deleted and
    /// replaced by a new file
    /// </summary>
    public class BatchDeleteItem
    {
        /// <summary>
        /// Chains to the two-argument constructor, so the path check and assignments run first and
        /// only then is Hash set.
        /// </summary>
        public BatchDeleteItem(ServerPath path, ServerFileSystemEntryType entryType, FileHash hash)
            : this(path, entryType)
        {
            Hash = hash;
        }

        public BatchDeleteItem(ServerPath path, ServerFileSystemEntryType entryType)
        {
            Guard.NotNull(path, "path");

            Path = path;
            EntryType = entryType;
        }

        public ServerFileSystemEntryType EntryType { get; private set; }

        public FileHash Hash { get; private set; }

        public ServerPath Path { get; private set; }

        #region Equality members

        public static bool operator ==(BatchDeleteItem left, BatchDeleteItem right)
        {
            // Object.Equals returns true when both sides are null and false when only one is.
            // Otherwise it calls the Equals override, so == never throws on null operands.
            return Object.Equals(left, right);
        }

        public static bool operator !=(BatchDeleteItem left, BatchDeleteItem right)
        {
            return !Object.Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check keeps a derived instance from comparing equal to a base instance
            // with the same fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((BatchDeleteItem)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = EntryType.GetHashCode();
                // A null hash contributes 0. Multiplying by 397 before each XOR keeps swapped
                // field values from cancelling out.
                hashCode = (hashCode * 397) ^ (Hash != null ? Hash.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Path != null ? Path.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return String.Format("Path: {0}, EntryType: {1}, Hash: {2}", Path, EntryType, Hash);
        }

        /// <summary>
        /// There is no null check here, because the only caller is Equals(object), which has
        /// already excluded null.
        /// </summary>
        protected bool Equals(BatchDeleteItem other)
        {
            return EntryType.Equals(other.EntryType) && object.Equals(Hash, other.Hash) && object.Equals(Path, other.Path);
        }

        #endregion
    }
}
