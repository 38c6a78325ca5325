/*
 * Describes a server event about a linked folder: the constructor checks the action and the target
 * path, stores the link details in read-only properties, and equality, hashing and text extend
 * those of ServerFileSpaceEvent with the link fields. Equality first requires the exact same
 * runtime type, then compares the base fields, then Action, TargetPath, PermissionLevel,
 * GranteeName and OwnerName. IsSyncedByDefault takes part in none of these, so two events that
 * differ only in that flag compare equal and hash alike.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class LinkEvent : ServerFileSpaceEvent
    {
        public LinkEvent(ServerPath path, long revision, ServerEventAction action, ServerPath targetPath, bool isSyncedByDefault = true, PermissionLevel? permissionLevel = null,
            string granteeName = null, string ownerName = null, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            // Only Created, Deleted, Moved and Updated are accepted; any other ServerEventAction
            // fails the guard with a message naming the rejected value.
            Guard.Requires(action.IsOneOf(ServerEventAction.Created, ServerEventAction.Deleted, ServerEventAction.Moved, ServerEventAction.Updated),
                "action", string.Format("value '{0}' not in range [Created, Deleted, Moved, Updated]", action));

            // The base constructor has already guarded Path; here the second path, the link
            // target, gets the same check.
            Guard.NotNull(targetPath, "targetPath");

            Action = action;
            TargetPath = targetPath;
            PermissionLevel = permissionLevel;
            GranteeName = granteeName;
            OwnerName = ownerName;
            IsSyncedByDefault = isSyncedByDefault;
        }


        // Public properties.

        public override FileSystemEntryType Type
        {
            // Always reported as a folder, whatever Path points at; the base ToString prints this
            // as ItemType.
            get { return FileSystemEntryType.Folder; }
        }

        public ServerEventAction Action
        {
            get; private set;
        }

        public ServerPath TargetPath
        {
            get; private set;
        }

        public PermissionLevel? PermissionLevel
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

        public bool IsSyncedByDefault
        {
            get; private set;
        }


        // Operators.

        public static bool operator ==(LinkEvent left, LinkEvent right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(LinkEvent left, LinkEvent right)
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

            return Equals((LinkEvent) obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                Int32 hashCode = base.GetHashCode();
                // Each field is folded in by multiplying the running value by 397 and XOR-ing the
                // next hash, and unchecked lets the multiplication wrap instead of throwing; a
                // base hash of 2 and an Action with value 1 give 2 * 397 ^ 1 = 795.
                hashCode = (hashCode * 397) ^ (int) Action;
                hashCode = (hashCode * 397) ^ (TargetPath != null ? TargetPath.GetHashCode() : 0);
                // A null PermissionLevel hashes to 0 through Nullable.GetHashCode.
                hashCode = (hashCode * 397) ^ PermissionLevel.GetHashCode();
                hashCode = (hashCode * 397) ^ (GranteeName != null ? GranteeName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (OwnerName != null ? OwnerName.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, Type: {1}, Action: {2}, TargetPath: {3}, PermissionLevel: {4}, GranteeName: {5}, OwnerName: {6}",
                        base.ToString(), Type, Action, TargetPath, PermissionLevel, GranteeName, OwnerName);
        }


        // Methods.

        protected bool Equals(LinkEvent other)
        {
            // base.Equals(other) binds to the protected ServerFileSpaceEvent overload, so the
            // shared fields are compared before the link fields; == on the nullable
            // PermissionLevel treats two nulls as equal.
            return base.Equals(other) && Action == other.Action && Object.Equals(TargetPath, other.TargetPath) && PermissionLevel == other.PermissionLevel &&
                string.Equals(GranteeName, other.GranteeName) && string.Equals(OwnerName, other.OwnerName);
        }
    }
}
