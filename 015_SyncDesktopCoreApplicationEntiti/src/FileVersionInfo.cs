/*
 * Describes one version of a file: its content hash, version number, author, whether the current
 * user wrote it, modification time and size. It is a mutable value object, and Equals and
 * GetHashCode use all six properties, so altering any of them changes both results.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Application.Entities
{
    public class FileVersionInfo
    {
        public FileHash Hash
        {
            get;
            set;
        }

        public int VersionNumber
        {
            get;
            set;
        }

        public string AuthorDisplayName
        {
            get;
            set;
        }

        public bool IsAuthoredByCurrentUser
        {
            get;
            set;
        }

        public DateTime ModificationDate 
        {
            get; 
            set;
        }

        public long Size 
        {
            get; 
            set;
        }

        public static bool operator ==(FileVersionInfo left, FileVersionInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FileVersionInfo left, FileVersionInfo right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // This is a reference check. Because obj is typed object, the overloaded == is not
            // used here and no recursion occurs.
            if (this == obj)
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((FileVersionInfo)obj);
        }

        public override int GetHashCode()
        {
            // Combines the six values in property order, multiplying by 397 before each XOR. A
            // null Hash or author name adds 0.
            return (((((Hash != null
                            ? Hash.GetHashCode()
                            : 0) * 397 ^ VersionNumber) * 397 ^
                      (AuthorDisplayName != null
                           ? AuthorDisplayName.GetHashCode()
                           : 0)) * 397 ^ IsAuthoredByCurrentUser.GetHashCode()) * 397 ^
                    ModificationDate.GetHashCode()) * 397 ^ Size.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Hash: {0}, VersionNumber: {1}, AuthorDisplayName: {2}, IsAuthoredByCurrentUser: {3}, ModificationDate: {4}, Size: {5}", Hash, VersionNumber, AuthorDisplayName, IsAuthoredByCurrentUser, ModificationDate, Size);
        }

        protected bool Equals(FileVersionInfo other)
        {
            // Hash goes through the static object.Equals, so either side may be null. The author
            // name is compared ordinally and case-sensitively. DateTime.Equals compares ticks
            // only, so equal times with a different DateTimeKind still match.
            return Equals(Hash, other.Hash) && VersionNumber == other.VersionNumber &&
                   string.Equals(AuthorDisplayName, other.AuthorDisplayName) &&
                   IsAuthoredByCurrentUser.Equals(other.IsAuthoredByCurrentUser) 
                   && ModificationDate.Equals(other.ModificationDate) && Size == other.Size;
        }
    }
}
