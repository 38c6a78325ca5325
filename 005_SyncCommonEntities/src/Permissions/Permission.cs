/*
 * Holds one permission on a server path: who it is granted to, at what level and whether it is
 * linked. It also carries optional details such as the link path, display names, expiry, password
 * and grantee status. Values are set once in a constructor and only read afterwards. Equality
 * compares every property, while the hash code mixes only path, identity, level and link flag, so
 * equal permissions always hash alike, but permissions that differ only in other fields share a
 * hash.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Users;

namespace Sync.Common.Entities.Permissions
{
    /// <summary>
    /// A permission granted on a server file system entry to a grantee.
    /// </summary>
    public class Permission : IEquatable<Permission>
    {
        public Permission(ServerPath path, FileSystemEntryType targetType, Identity granteeIdentity, PermissionLevel permissionLevel, bool isLinked,
            bool? isSyncedByDefault = null, ServerPath linkPath = null, string ownerDisplayName = null, string granteeDisplayName = null,
            TimeSpan? expirationPeriod = null, string password = null, DateTime? creationDate = null, bool isDirect = false,
            ContactType granteeType = ContactType.RegularUser, UserStatus granteeStatus = UserStatus.Enabled,
            bool? isInheritedFromGroup = null, bool? isGranteeNotified = null)
        {
            // Only path and grantee identity are checked for null; every other argument, including
            // the optional ones, is stored as given.
            Guard.NotNull(path, "path");
            Guard.NotNull(granteeIdentity, "granteeIdentity");

            Path = path;
            TargetType = targetType;
            Identity = granteeIdentity;
            PermissionLevel = permissionLevel;
            IsLinked = isLinked;
            IsSyncedByDefault = isSyncedByDefault;
            LinkPath = linkPath;
            OwnerDisplayName = ownerDisplayName;
            GranteeDisplayName = granteeDisplayName;
            ExpirationPeriod = expirationPeriod;
            Password = password;
            CreationDate = creationDate;
            IsDirect = isDirect;
            GranteeType = granteeType;
            GranteeStatus = granteeStatus;
            IsInheritedFromGroup = isInheritedFromGroup;
            IsGranteeNotified = isGranteeNotified;
        }

        /// <summary>
        /// Creates a permission whose entry type is not known (it is taken as <see cref="FileSystemEntryType.File"/>).
        /// </summary>
        public Permission(ServerPath path, Identity granteeIdentity, PermissionLevel permissionLevel, bool isLinked,
            bool? isSyncedByDefault = null, ServerPath linkPath = null, string ownerDisplayName = null, string granteeDisplayName = null,
            TimeSpan? expirationPeriod = null, string password = null, DateTime? creationDate = null, bool isDirect = false,
            ContactType granteeType = ContactType.RegularUser, UserStatus granteeStatus = UserStatus.Enabled,
            bool? isInheritedFromGroup = null, bool? isGranteeNotified = null)
            : this(path, FileSystemEntryType.File, granteeIdentity, permissionLevel, isLinked, isSyncedByDefault, linkPath, ownerDisplayName,
                granteeDisplayName, expirationPeriod, password, creationDate, isDirect, granteeType, granteeStatus, isInheritedFromGroup, isGranteeNotified)
        {
        }

        /// <summary>
        /// Path and Identity are never null after construction, and Equals and GetHashCode call
        /// them directly on that basis.
        /// </summary>
        public ServerPath Path { get; private set; }

        public FileSystemEntryType TargetType { get; private set; }

        public Identity Identity { get; private set; }

        public PermissionLevel PermissionLevel { get; private set; }

        public bool IsLinked { get; private set; }

        public bool? IsSyncedByDefault { get; private set; }

        public ServerPath LinkPath { get; private set; }

        public string OwnerDisplayName { get; private set; }

        public string GranteeDisplayName { get; private set; }

        public TimeSpan? ExpirationPeriod { get; private set; }

        public string Password { get; private set; }

        public DateTime? CreationDate { get; private set; }

        public bool IsDirect { get; private set; }

        public ContactType GranteeType { get; private set; }

        public UserStatus GranteeStatus { get; private set; }

        public bool? IsInheritedFromGroup { get; private set; }

        public bool? IsGranteeNotified { get; private set; }

        public static bool operator ==(Permission left, Permission right)
        {
            // Static object.Equals treats two nulls as equal and one null as unequal; otherwise it
            // calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(Permission left, Permission right)
        {
            return !Equals(left, right);
        }

        public bool Equals(Permission other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // Path and Identity are called directly because they cannot be null, while LinkPath
            // and the string fields may be null, so they go through static Equals or
            // string.Equals. Those string comparisons are case-sensitive. Nullable fields compare
            // with ==, which is true when both are null. Identity equality needs the same identity
            // kind and ignores the case of its value.
            return Path.Equals(other.Path) && TargetType == other.TargetType && Identity.Equals(other.Identity) &&
                   PermissionLevel == other.PermissionLevel && IsLinked == other.IsLinked && IsSyncedByDefault == other.IsSyncedByDefault &&
                   Equals(LinkPath, other.LinkPath) && string.Equals(OwnerDisplayName, other.OwnerDisplayName) &&
                   string.Equals(GranteeDisplayName, other.GranteeDisplayName) && ExpirationPeriod == other.ExpirationPeriod &&
                   string.Equals(Password, other.Password) && CreationDate == other.CreationDate && IsDirect == other.IsDirect &&
                   GranteeType == other.GranteeType && GranteeStatus == other.GranteeStatus &&
                   IsInheritedFromGroup == other.IsInheritedFromGroup && IsGranteeNotified == other.IsGranteeNotified;
        }

        /// <summary>
        /// Null, or any object that is not a Permission, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as Permission);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only four fields feed the hash: each step multiplies the running value by 397
                // and XORs in the next field. The unchecked block lets the product wrap on
                // overflow rather than throw. For example, a path hash of 1 and an identity hash
                // of 2 give 1 * 397 ^ 2 = 399.
                var hashCode = Path.GetHashCode();
                hashCode = (hashCode * 397) ^ Identity.GetHashCode();
                // The level enters the hash as its underlying int value.
                hashCode = (hashCode * 397) ^ (int)PermissionLevel;
                hashCode = (hashCode * 397) ^ IsLinked.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Lists a subset of the fields: the password, display names, expiry, creation date,
            // grantee type and status, and the remaining flags are left out.
            return string.Format("Path: {0}, TargetType: {1}, Identity: {2}, PermissionLevel: {3}, IsLinked: {4}, LinkPath: {5}, IsDirect: {6}",
                Path, TargetType, Identity, PermissionLevel, IsLinked, LinkPath, IsDirect);
        }
    }
}
