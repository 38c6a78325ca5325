/*
 * Reports that a permission was created or updated: the constructor limits the action to those
 * two, requires the Permission object, and keeps the grantee and owner names and an optional link
 * path. The entry type is not stored but read from the permission's TargetType on each access.
 * Equality, hashing and text use the base fields plus Action, Permission, GranteeName and
 * OwnerName. LinkPath appears in none of them, so two events that differ only in link path compare
 * equal.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class PermissionEvent : ServerFileSpaceEvent
    {
        public PermissionEvent(ServerPath path, long revision, ServerEventAction action, Permission permission, string granteeName = null, string ownerName = null,
            DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null, ServerPath linkPath = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            // Any action other than Created or Updated fails the guard, and the message quotes the
            // rejected value.
            Guard.Requires(action.IsOneOf(ServerEventAction.Created, ServerEventAction.Updated), "action", string.Format("value '{0}' not in range [Created, Updated]", action));
            // Type reads Permission.TargetType with no null test of its own, so it relies on this
            // check.
            Guard.NotNull(permission, "permission");

            Action = action;
            Permission = permission;
            GranteeName = granteeName;
            OwnerName = ownerName;
            // LinkPath may stay null; it is kept for readers of the property only and is not
            // compared, hashed or printed.
            LinkPath = linkPath;
        }


        // Public properties.

        public override FileSystemEntryType Type
        {
            // Derived on every read rather than stored, so it always matches the permission held
            // by the event.
            get { return Permission.TargetType; }
        }

        public ServerEventAction Action
        {
            get; private set;
        }

        public Permission Permission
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

        public ServerPath LinkPath
        {
            get; private set;
        }


        // Operators.

        public static bool operator ==(PermissionEvent left, PermissionEvent right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(PermissionEvent left, PermissionEvent right)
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

            return Equals((PermissionEvent)obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                Int32 hashCode = base.GetHashCode();
                // Same 397-multiply-and-XOR fold as the base; for a base hash of 10 and an Action
                // with value 2, the running value becomes 3970 ^ 2 = 3968.
                hashCode = (hashCode * 397) ^ (int)Action;
                hashCode = (hashCode * 397) ^ (Permission != null ? Permission.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (GranteeName != null ? GranteeName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (OwnerName != null ? OwnerName.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, Type: {1}, Action: {2}, Permission: {3}, GranteeName: {4}, OwnerName: {5}",
                        base.ToString(), Type, Action, Permission, GranteeName, OwnerName);
        }


        // Methods.

        protected bool Equals(PermissionEvent other)
        {
            // Permission is compared with Object.Equals, so the permission's own Equals decides
            // whether the two match.
            return base.Equals(other) && Action == other.Action && Object.Equals(Permission, other.Permission) &&
                string.Equals(GranteeName, other.GranteeName) && string.Equals(OwnerName, other.OwnerName);
        }
    }
}
