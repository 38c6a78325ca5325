/*
 * Carries the lock state reported for a server file: whether the current user holds the lock, who
 * holds it and when it was taken. All properties are settable, and equality and hashing cover all
 * three. An instance changed after going into a hashed collection may therefore no longer be found
 * there. ToString lists the same three values in the same order.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    using System;

    /// <summary>
    ///     Encapsulates information about file lock on server
    /// </summary>
    public class ServerFileLockInfo
    {
        public bool IsLockedByCurrentUser { get; set; }

        public string LockerDisplayName { get; set; }

        public DateTime LockDate { get; set; }

        public static bool operator ==(ServerFileLockInfo left, ServerFileLockInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ServerFileLockInfo left, ServerFileLockInfo right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;

            return Equals((ServerFileLockInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A bool hashes to 1 or 0. That value is the seed, and each later field is mixed
                // in by multiplying the running value by 397 and XOR-ing.
                var hashCode = IsLockedByCurrentUser.GetHashCode();
                hashCode = (hashCode * 397) ^ (LockerDisplayName != null ? LockerDisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ LockDate.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format(
                "IsLockedByCurrentUser: {0}, LockerDisplayName: {1}, LockDate: {2}",

                IsLockedByCurrentUser, LockerDisplayName, LockDate);
        }

        protected bool Equals(ServerFileLockInfo other)
        {
            // DateTime.Equals compares ticks only, so two dates with the same ticks but a
            // different Kind count as equal. Names compare ordinally, and a null name equals only
            // another null.
            return IsLockedByCurrentUser.Equals(other.IsLockedByCurrentUser)
                   && string.Equals(LockerDisplayName, other.LockerDisplayName) && LockDate.Equals(other.LockDate);
        }
    }
}
