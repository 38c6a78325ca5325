/*
 * Gathers what the client knows about one synced file: local and server paths, sync status, local
 * and server version details, permission level, allowed actions, server lock and co-editors. All
 * properties can be set freely, yet equality and hashing depend on most of them, so an instance
 * must not change while it is a key in a dictionary or set. IsMasterCoeditor and
 * ItemServerVersionRevision are left out of both Equals and GetHashCode.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Collections;

namespace Sync.Desktop.Core.Application.Entities
{
    public class FileSyncInfo
    {
        public string LocalPath
        {
            get;
            set;
        }

        public ServerPath ServerPath
        {
            get; 
            set;
        }

        public FileSyncStatus SyncStatus
        {
            get;
            set;
        }

        public FileVersionInfo LocalVersionInfo
        {
            get; 
            set;
        }

        public FileVersionInfo ServerVersionInfo
        {
            get;
            set;
        }

        public PermissionLevel PermissionLevel
        {
            get;
            set;
        }

        public ItemActions AvailableActions
        {
            get;
            set;
        }

        public ServerFileLockInfo ServerLockInfo
        {
            get;
            set;
        }

        public bool IsLatestVersion
        {
            get;
            set;
        }

        public List<CoeditorInfo> Coeditors
        {
            get;
            set;
        }

        public bool IsMasterCoeditor
        {
            get; 
            set;
        }

        public long ItemServerVersionRevision
        {
            get; 
            set;
        }

        /// <summary>
        /// This is true only when the file has no server version and the permission level is View.
        /// For example, ServerVersionInfo null with View yields true, while any server version
        /// makes it false.
        /// </summary>
        public bool IsSavedToFolderWithViewPermissions
        {
            get
            {
                return ServerVersionInfo == null && PermissionLevel == PermissionLevel.View;
            }
        }

        public static bool operator ==(FileSyncInfo left, FileSyncInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FileSyncInfo left, FileSyncInfo right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // This is an exact runtime type match, so an instance of a derived class never equals
            // a plain FileSyncInfo.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((FileSyncInfo)obj);
        }

        public override int GetHashCode()
        {
            // Fields are folded in the same order that Equals checks them, each step multiplying
            // by 397 and XOR-ing in the next value. A null reference adds 0, and a null co-editor
            // list and an empty one both add 0.
            return (((((((((LocalPath != null
                                ? LocalPath.GetHashCode()
                                : 0) * 397 ^
                           (ServerPath != null
                                ? ServerPath.GetHashCode()
                                : 0)) * 397 ^ (int)SyncStatus) * 397 ^
                         (LocalVersionInfo != null
                              ? LocalVersionInfo.GetHashCode()
                              : 0)) * 397 ^
                        (ServerVersionInfo != null
                             ? ServerVersionInfo.GetHashCode()
                             : 0)) * 397 ^ (int)PermissionLevel) * 397 ^
                      (AvailableActions != null
                           ? AvailableActions.GetHashCode()
                           : 0)) * 397 ^
                     (ServerLockInfo != null
                          ? ServerLockInfo.GetHashCode()
                          : 0)) * 397 ^ IsLatestVersion.GetHashCode()) * 397 ^
                   (Coeditors != null && Coeditors.Any()
                        ? CollectionEqualityComparer.GetHashCode(Coeditors)
                        : 0);
        }

        public override string ToString()
        {
            // Includes the derived IsSavedToFolderWithViewPermissions flag but not IsLatestVersion
            // or the co-editors.
            return string.Format("LocalPath: {0}, ServerPath: {1}, SyncStatus: {2}, LocalVersionInfo: {3}, ServerVersionInfo: {4}PermissionLevel: {5}, AvailableActions: {6}, ServerLockInfo: {7}, IsSavedToFolderWithViewPermissions {8}", LocalPath, ServerPath, SyncStatus, LocalVersionInfo, ServerVersionInfo, PermissionLevel, AvailableActions, ServerLockInfo, IsSavedToFolderWithViewPermissions);
        }

        protected bool Equals(FileSyncInfo other)
        {
            // Nested objects are compared with the static object.Equals, which handles a null on
            // either side before it calls their own Equals. Co-editor lists are compared through
            // CollectionEqualityComparer.
            return string.Equals(LocalPath, other.LocalPath) &&
                   Equals(ServerPath, other.ServerPath) 
                && SyncStatus == other.SyncStatus && 
                Equals(LocalVersionInfo, other.LocalVersionInfo) && 
                Equals(ServerVersionInfo, other.ServerVersionInfo) && PermissionLevel == other.PermissionLevel && 
                Equals(AvailableActions, other.AvailableActions) &&
                Equals(ServerLockInfo, other.ServerLockInfo) && 
                IsLatestVersion.Equals(other.IsLatestVersion) && 
                CollectionEqualityComparer.Equals(Coeditors, other.Coeditors);
        }
    }
}
