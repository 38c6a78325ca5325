/*
 * Reports that a permission on a file or folder was removed. Unlike the other events, the entry
 * type is not fixed: it is passed in and kept in a private read-only field that Type returns. The
 * grantee identity is required, while the linked flag, the names and the grantee type are
 * optional, with GranteeType defaulting to RegularUser. Every stored field, the type included,
 * feeds Equals, GetHashCode and ToString, so events that differ in any of them are distinct.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    /// <summary>
    /// A permission has been deleted.
    /// </summary>
    public class PermissionDeletedEvent : ServerFileSpaceEvent
    {
        /// <summary>
        /// Backing value for Type, set once in the constructor from targetType and compared
        /// directly in Equals and GetHashCode.
        /// </summary>
        private readonly FileSystemEntryType type;

        public PermissionDeletedEvent(ServerPath path, long revision, FileSystemEntryType targetType, Identity identity, bool isLinked = false, 
            string granteeName = null, string ownerName = null, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null,
            ContactType granteeType = ContactType.RegularUser)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            // Identity is the only argument checked here; the names may be null and then hash to
            // 0.
            Guard.NotNull(identity, "identity");

            type = targetType;
            Identity = identity;
            IsLinked = isLinked;
            GranteeName = granteeName;
            OwnerName = ownerName;
            GranteeType = granteeType;
        }


        // Public properties.

        public override FileSystemEntryType Type
        {
            get { return type; }
        }

        public Identity Identity
        {
            get; private set;
        }

        public bool IsLinked
        {
            get; private set;
        }

        public string GranteeName
        {
            get; private set;
        }

        public string OwnerName
        {
            get; private set;
        }

        public ContactType GranteeType
        {
            get; private set;
        }


        // Operators.

        public static bool operator ==(PermissionDeletedEvent left, PermissionDeletedEvent right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(PermissionDeletedEvent left, PermissionDeletedEvent right)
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

            // Reached only when obj has exactly this runtime type, so the cast cannot fail.
            return Equals((PermissionDeletedEvent)obj);
        }

        public override string ToString()
        {
            return string.Format("{0}, Type: {1}, Identity: {2}, IsLinked: {3}, GranteeName: {4}, OwnerName: {5}, GranteeType: {6}",
                base.ToString(), Type, Identity, IsLinked, GranteeName, OwnerName, GranteeType);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                Int32 hashCode = base.GetHashCode();
                // The enum is cast to its underlying int, so a targetType with value 1 makes this
                // step (base hash * 397) ^ 1.
                hashCode = (hashCode * 397) ^ (int)type;
                hashCode = (hashCode * 397) ^ (Identity != null ? Identity.GetHashCode() : 0);
                // bool.GetHashCode gives 1 for true and 0 for false, so IsLinked changes only the
                // lowest bit of the running value.
                hashCode = (hashCode * 397) ^ IsLinked.GetHashCode();
                hashCode = (hashCode * 397) ^ (GranteeName != null ? GranteeName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (OwnerName != null ? OwnerName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ GranteeType.GetHashCode();
                return hashCode;
            }
        }


        // Methods.

        protected bool Equals(PermissionDeletedEvent other)
        {
            // Compares the base fields first, then every field set by the constructor; static
            // string.Equals treats two null names as equal and a null name as different from an
            // empty one.
            return base.Equals(other) && type == other.type && Object.Equals(Identity, other.Identity) && IsLinked.Equals(other.IsLinked) 
                && string.Equals(GranteeName, other.GranteeName) && string.Equals(OwnerName, other.OwnerName) && GranteeType == other.GranteeType;
        }
    }
}
