/*
 * Describes a lock placed on a server file: the constructor requires a ServerFileLock, and the
 * event's identity is the base event fields plus that lock. Equality demands the same runtime type
 * and an equal FileLock by the lock's own Equals, Type is fixed to File, and ToString appends the
 * lock's own text after the base description.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class LockEvent : ServerFileSpaceEvent
    {
        public LockEvent(ServerPath path, long revision, ServerFileLock fileLock, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            // The lock is the only thing this event adds to the base, so it is guarded before
            // being stored.
            Guard.NotNull(fileLock, "fileLock");
            FileLock = fileLock;
        }


        // Public properties.

        public override FileSystemEntryType Type
        {
            get { return FileSystemEntryType.File; }
        }

        public ServerFileLock FileLock
        {
            get; private set;
        }


        // Operators.

        public static bool operator ==(LockEvent left, LockEvent right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(LockEvent left, LockEvent right)
        {
            return !Object.Equals(left, right);
        }

        public override Boolean Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LockEvent) obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                Int32 hashCode = base.GetHashCode();
                // Starts from the base hash of path, revision and user, then folds in the lock
                // with the same 397-multiply-and-XOR step.
                hashCode = (hashCode * 397) ^ (FileLock != null ? FileLock.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, LockInfo: {1}",
                        base.ToString(), FileLock);
        }


        // Methods.

        protected bool Equals(LockEvent other)
        {
            // Object.Equals compares the two locks through their own Equals and treats two null
            // locks as equal.
            return base.Equals(other) && Object.Equals(FileLock, other.FileLock);
        }
    }
}
