/*
 * Holds one grantee's row in the sharing dialog: who the grantee is, the level granted, group
 * sizes, service status, notification and link flags, and an optional password. It is a mutable
 * value object where only the identity is required and every property can be reassigned. Equality
 * and hashing cover all ten properties.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Users;

namespace Sync.Common.Entities.Permissions
{
    public class ShareDialogPermission
    {
        public ShareDialogPermission(Identity granteeIdentity, PermissionLevel permissionLevel, bool isLinked,
            string granteeDisplayName, ContactType granteeType, int? groupMemberCount, int? countOfMembersWithDifferentLevel,
            UserServiceStatus granteeServiceStatus, bool isGranteeNotified, string password)
        {
            // Only the identity is checked; the display name, password and counts may be null.
            Guard.NotNull(granteeIdentity, nameof(granteeIdentity));

            GranteeIdentity = granteeIdentity;
            GranteeDisplayName = granteeDisplayName;
            PermissionLevel = permissionLevel;
            GranteeType = granteeType;
            GroupMemberCount = groupMemberCount;
            CountOfMembersWithDifferentLevel = countOfMembersWithDifferentLevel;
            GranteeServiceStatus = granteeServiceStatus;
            IsLinked = isLinked;
            IsGranteeNotified = isGranteeNotified;
            Password = password;
        }

        public Identity GranteeIdentity { get; set; }

        public string GranteeDisplayName { get; set; }

        public PermissionLevel PermissionLevel { get; set; }

        public ContactType GranteeType { get; set; }

        /// <summary>
        /// Null is distinct from 0 in both Equals and GetHashCode.
        /// </summary>
        public int? GroupMemberCount { get; set; }

        public int? CountOfMembersWithDifferentLevel { get; set; }

        public UserServiceStatus GranteeServiceStatus { get; set; }

        public bool IsLinked { get; set; }

        public bool IsGranteeNotified { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Goes to the static object.Equals, which handles null operands and reference identity
        /// before calling the override below.
        /// </summary>
        public static bool operator ==(ShareDialogPermission left, ShareDialogPermission right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ShareDialogPermission left, ShareDialogPermission right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so an instance of a derived class never equals a base
            // instance even with identical values.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ShareDialogPermission)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Every property feeds the hash and all are settable, so changing one while the
                // instance sits in a hashed collection leaves it under its old hash. Nullable
                // counts hash to 0 when empty, and enums enter as their integer value.
                var hashCode = GranteeIdentity != null ? GranteeIdentity.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (GranteeDisplayName != null ? GranteeDisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)PermissionLevel;
                hashCode = (hashCode * 397) ^ (int)GranteeType;
                hashCode = (hashCode * 397) ^ GroupMemberCount.GetHashCode();
                hashCode = (hashCode * 397) ^ CountOfMembersWithDifferentLevel.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)GranteeServiceStatus;
                hashCode = (hashCode * 397) ^ IsLinked.GetHashCode();
                hashCode = (hashCode * 397) ^ IsGranteeNotified.GetHashCode();
                hashCode = (hashCode * 397) ^ (Password != null ? Password.GetHashCode() : 0);

                return hashCode;
            }
        }

        /// <summary>
        /// Called only after the null and type checks in Equals(object), so other must not be null.
        /// Strings are compared ordinally and case-sensitively, so two entries whose display names
        /// differ only in case are unequal.
        /// </summary>
        protected bool Equals(ShareDialogPermission other)
        {
            return Equals(GranteeIdentity, other.GranteeIdentity) && 
                string.Equals(GranteeDisplayName, other.GranteeDisplayName) && 
                PermissionLevel == other.PermissionLevel && 
                GranteeType == other.GranteeType && 
                GroupMemberCount == other.GroupMemberCount && 
                CountOfMembersWithDifferentLevel == other.CountOfMembersWithDifferentLevel &&
                GranteeServiceStatus == other.GranteeServiceStatus &&
                IsLinked.Equals(other.IsLinked) &&
                IsGranteeNotified.Equals(other.IsGranteeNotified) && 
                string.Equals(Password, other.Password);
        }
    }
}
