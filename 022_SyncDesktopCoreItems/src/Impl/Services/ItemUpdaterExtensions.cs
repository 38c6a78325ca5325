/*
 * Builds changed copies of Permission and ServerFileLock values by calling their constructors with
 * every value taken from the old object except the one being replaced. The old object is passed in
 * and read but never altered.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Permissions;

    internal static class ItemUpdaterExtensions
    {
        #region Public Methods and Operators

        /// <summary>
        /// Replaces only the path and passes the other sixteen values unchanged. The arguments are
        /// positional, so their order must match the Permission constructor exactly.
        /// ChangePermissionLinkPath repeats the same list, so a change to the constructor must be
        /// made in both methods.
        /// </summary>
        public static Permission ChangePermissionServerPath(this Permission oldPermission, ServerPath newServerPath)
        {
            return new Permission(
                newServerPath,
                oldPermission.TargetType,
                oldPermission.Identity,
                oldPermission.PermissionLevel,
                oldPermission.IsLinked,
                oldPermission.IsSyncedByDefault,
                oldPermission.LinkPath,
                oldPermission.OwnerDisplayName,
                oldPermission.GranteeDisplayName,
                oldPermission.ExpirationPeriod,
                oldPermission.Password,
                oldPermission.CreationDate,
                oldPermission.IsDirect,
                oldPermission.GranteeType,
                oldPermission.GranteeStatus,
                oldPermission.IsInheritedFromGroup,
                oldPermission.IsGranteeNotified);
        }

        /// <summary>
        /// Keeps the original Path and replaces only LinkPath, which is the seventh argument. Every
        /// other value is copied from the old permission in the same order as in
        /// ChangePermissionServerPath.
        /// </summary>
        public static Permission ChangePermissionLinkPath(this Permission oldPermission, ServerPath newLinkPath)
        {
            return new Permission(
                oldPermission.Path,
                oldPermission.TargetType,
                oldPermission.Identity,
                oldPermission.PermissionLevel,
                oldPermission.IsLinked,
                oldPermission.IsSyncedByDefault,
                newLinkPath,
                oldPermission.OwnerDisplayName,
                oldPermission.GranteeDisplayName,
                oldPermission.ExpirationPeriod,
                oldPermission.Password,
                oldPermission.CreationDate,
                oldPermission.IsDirect,
                oldPermission.GranteeType,
                oldPermission.GranteeStatus,
                oldPermission.IsInheritedFromGroup,
                oldPermission.IsGranteeNotified);
        }

        /// <summary>
        /// Rebuilds the lock with the new path and the same locker identity, locker display name
        /// and lock date.
        /// </summary>
        public static ServerFileLock ChangeLockServerPath(this ServerFileLock oldLock, ServerPath newServerPath)
        {
            return new ServerFileLock(newServerPath, oldLock.LockerIdentity, oldLock.LockerDisplayName, oldLock.LockDate);
        }

        #endregion
    }
}
