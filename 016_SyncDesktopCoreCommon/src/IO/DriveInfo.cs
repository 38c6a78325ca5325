/*
 * Describes a drive as a file system entry: it passes path and dates to the base with a null last
 * argument, and adds a fixed flag and free space. Equality and hashing use the path (ignoring
 * case), both dates and the fixed flag, so free space never affects them.
 */
using System;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Common.IO
{
    public class DriveInfo : FileSystemEntryInfo
    {
        public DriveInfo(String path, DateTime creationDate, DateTime lastModifiedDate, Boolean isFixed, Int64 freeSpace):base(path, creationDate, lastModifiedDate, null)
        {
            IsFixed = isFixed;
            FreeSpace = freeSpace;
        }

        public Boolean IsFixed { get; private set; }
        public Int64 FreeSpace { get; set; }

        public static Boolean operator ==(DriveInfo left, DriveInfo right)
        {
            // Object.Equals returns true when both sides are null and false when only one is, then
            // calls the Equals override.
            return Object.Equals(left, right);
        }

        public static Boolean operator !=(DriveInfo left, DriveInfo right)
        {
            return !Object.Equals(left, right);
        }

        public override Int32 GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals, so "C:\" and "c:\" hash alike.
            Int32 result = Path != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Path) : 0;
            result = (result * 397) ^ CreationDate.GetHashCode();
            result = (result * 397) ^ LastModifiedDate.GetHashCode();
            result = (result * 397) ^ IsFixed.GetHashCode();
            return result;
        }

        public override Boolean Equals(object obj)
        {
            if (Object.ReferenceEquals(obj, null)) return false;
            if (Object.ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a plain
            // DriveInfo.
            if (obj.GetType() != GetType()) return false;
            return Equals((DriveInfo) obj);
        }

        /// <summary>
        /// Expects other to be non-null, which the public overload guarantees.
        /// </summary>
        protected Boolean Equals(DriveInfo other)
        {
            return string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase) && CreationDate == other.CreationDate && LastModifiedDate == other.LastModifiedDate && IsFixed == other.IsFixed;
        }
    }
}
