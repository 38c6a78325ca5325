/*
 * Reports that a pending unlock request on a file was removed. It requires the UnlockRequest,
 * accepts an optional owner display name and fixes Type to File. Equality, hashing and text use
 * the base fields plus only the requester's identity, not the whole request. Two such events on
 * the same path and revision by the same user are therefore equal whenever the requesters match,
 * even if other request details or OwnerDisplayName differ.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class UnlockRequestDeletedEvent : ServerFileSpaceEvent
    {
        public UnlockRequestDeletedEvent(ServerPath path, long revision, UnlockRequest unlockRequest, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null, string ownerDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            // GetHashCode, ToString and Equals all read UnlockRequest.RequesterIdentity with no
            // null test on UnlockRequest, so they rely on this check.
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

        public static bool operator ==(UnlockRequestDeletedEvent left, UnlockRequestDeletedEvent right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(UnlockRequestDeletedEvent left, UnlockRequestDeletedEvent right)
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

            return Equals((UnlockRequestDeletedEvent)obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                Int32 hashCode = base.GetHashCode();
                // A null requester identity contributes 0, and the request as a whole is never
                // hashed.
                hashCode = (hashCode * 397) ^ (UnlockRequest.RequesterIdentity != null ? UnlockRequest.RequesterIdentity.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, RequesterIdentity: {1}",
                        base.ToString(), UnlockRequest.RequesterIdentity);
        }


        // Methods.

        protected bool Equals(UnlockRequestDeletedEvent other)
        {
            // other.UnlockRequest is dereferenced directly, because the other event was built
            // through the same guarded constructor.
            return base.Equals(other) && Object.Equals(UnlockRequest.RequesterIdentity, other.UnlockRequest.RequesterIdentity);
        }
    }
}
