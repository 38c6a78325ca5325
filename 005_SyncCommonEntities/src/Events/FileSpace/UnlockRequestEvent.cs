/*
 * Reports a new unlock request on a file: it requires the UnlockRequest, takes an optional owner
 * display name and fixes Type to File. It compares, hashes and prints the whole request on top of
 * the base fields. Unlike UnlockRequestDeletedEvent, everything the request's own Equals checks
 * decides equality here. OwnerDisplayName is left out of equality, hashing and text.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class UnlockRequestEvent : ServerFileSpaceEvent
    {
        public UnlockRequestEvent(ServerPath path, long revision, UnlockRequest unlockRequest, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null, string ownerDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            // The request is required; the owner display name may be null.
            Guard.NotNull(unlockRequest, "unlockRequest");

            UnlockRequest = unlockRequest;
            OwnerDisplayName = ownerDisplayName;
        }


        // Public properties.

        public override FileSystemEntryType Type
        {
            get { return FileSystemEntryType.File; }
        }

        public UnlockRequest UnlockRequest
        {
            get; private set;
        }

        public string OwnerDisplayName
        {
            get; private set;
        }


        // Operators.

        public static bool operator ==(UnlockRequestEvent left, UnlockRequestEvent right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(UnlockRequestEvent left, UnlockRequestEvent right)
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

            return Equals((UnlockRequestEvent)obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                Int32 hashCode = base.GetHashCode();
                // Folds in the hash of the full request with the 397-multiply-and-XOR step.
                hashCode = (hashCode * 397) ^ (UnlockRequest != null ? UnlockRequest.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // The request is printed through its own ToString, after the base text.
            return string.Format("{0}, UnlockRequestInfo: {1}",
                        base.ToString(), UnlockRequest);
        }


        // Methods.

        protected bool Equals(UnlockRequestEvent other)
        {
            // After its null checks, Object.Equals delegates to the request's Equals, so two
            // events match only when their requests match as wholes.
            return base.Equals(other) && Object.Equals(UnlockRequest, other.UnlockRequest);
        }
    }
}
