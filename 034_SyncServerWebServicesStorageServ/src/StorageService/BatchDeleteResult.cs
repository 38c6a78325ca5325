/*
 * Defines BatchDeleteResult, the immutable outcome of deleting one batch entry: its path, entry
 * type, an optional error code and an optional revision. Success is never stored. It is derived
 * from whether an error code is present. Equality is by value over all four fields, while ToString
 * leaves the revision out.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    public class BatchDeleteResult
    {
        /// <summary>
        /// The constructor parameter named storageServiceErrorCode is stored as ErrorCode. Null
        /// means no error.
        /// </summary>
        public BatchDeleteResult(ServerPath path, ServerFileSystemEntryType entryType, BatchDeleteErrorCode? storageServiceErrorCode, long? revision)
        {
            Guard.NotNull(path, "path");

            Path = path;
            EntryType = entryType;
            ErrorCode = storageServiceErrorCode;
            Revision = revision;
        }

        public bool DeletedSuccessfully
        {
            // For example, a null ErrorCode yields true and any error code value yields false.
            // Revision plays no part in this result.
            get { return !ErrorCode.HasValue; }
        }

        public ServerFileSystemEntryType EntryType { get; private set; }

        public BatchDeleteErrorCode? ErrorCode { get; private set; }

        public ServerPath Path { get; private set; }

        public long? Revision { get; private set; }

        #region Equality members

        public static bool operator ==(BatchDeleteResult left, BatchDeleteResult right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(BatchDeleteResult left, BatchDeleteResult right)
        {
            return !Object.Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((BatchDeleteResult)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = EntryType.GetHashCode();
                // A nullable with no value hashes to 0, so an absent error code needs no special
                // branch.
                hashCode = (hashCode * 397) ^ ErrorCode.GetHashCode();
                hashCode = (hashCode * 397) ^ (Path != null ? Path.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Revision.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return String.Format("Path: {0}, EntryType: {1}, ServerError: {2}", Path, EntryType, ErrorCode);
        }

        protected bool Equals(BatchDeleteResult other)
        {
            // Nullable Equals and the lifted == treat two missing values as equal and a missing
            // value as unequal to any present one.
            return EntryType.Equals(other.EntryType) && ErrorCode.Equals(other.ErrorCode) && object.Equals(Path, other.Path) && Revision == other.Revision;
        }

        #endregion
    }
}
