/*
 * Describes how the shell should show a file or folder: sync and share icons, permission level,
 * ignore flag, available actions and any server lock. The constructor supplies a fresh
 * ItemActions, so AvailableActions starts non-null, though the setter may still store null, which
 * hashing and Equals both tolerate. Equality checks the enum fields first, then AvailableActions
 * and ServerLockInfo through static object.Equals. The lock info is therefore compared by value
 * through ServerFileLockInfo's own override.
 */
namespace Sync.Desktop.Core.Application.Entities.Shell
{
    using Sync.Common.Entities.Permissions;

    /// <summary>
    ///     Information about file or folder that has icon or event in Windows Shell
    /// </summary>
    public class ShellItemInfo
    {
        public ShellItemInfo()
        {
            AvailableActions = new ItemActions();
        }

        public ShellItemSyncIconType SyncIconType { get; set; }

        public ShellItemShareIconType ShareIconType { get; set; }

        public PermissionLevel PermissionLevel { get; set; }

        public bool IsIgnored { get; set; }

        public ItemActions AvailableActions { get; set; }

        public ServerFileLockInfo ServerLockInfo { get; set; }

        public static bool operator ==(ShellItemInfo left, ShellItemInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ShellItemInfo left, ShellItemInfo right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ShellItemInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Enums are cast to their integer values and folded in order. For example, a
                // SyncIconType of value 1 and a ShareIconType of value 2 give 1*397 XOR 2 = 399
                // before PermissionLevel is mixed in.
                var hashCode = (int)SyncIconType;
                hashCode = (hashCode * 397) ^ (int)ShareIconType;
                hashCode = (hashCode * 397) ^ (int)PermissionLevel;
                hashCode = (hashCode * 397) ^ (AvailableActions != null ? AvailableActions.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ServerLockInfo != null ? ServerLockInfo.GetHashCode() : 0);
                return hashCode;
            }
        }

        protected bool Equals(ShellItemInfo other)
        {
            return SyncIconType == other.SyncIconType && ShareIconType == other.ShareIconType
                   && PermissionLevel == other.PermissionLevel && Equals(AvailableActions, other.AvailableActions)
                   && Equals(ServerLockInfo, other.ServerLockInfo);
        }
    }
}
