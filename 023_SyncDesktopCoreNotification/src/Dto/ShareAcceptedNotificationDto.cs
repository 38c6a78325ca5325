/*
 * Carries a notification that a shared folder was linked locally, with owner, server path, local
 * path and permission level. Its type is always SharedFolderLinked.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;

namespace Sync.Desktop.Core.Notification.Dto
{
    public class ShareAcceptedNotificationDto : NotificationDto
    {
        /// <summary>
        /// The server path comes before the local path here, which is the reverse order of the
        /// local-item DTOs.
        /// </summary>
        public ShareAcceptedNotificationDto(Guid id, DateTime eventDateTime, ServerPath serverPath, LocalPath localPath, PermissionLevel permissionLevel, string ownerName)
            : base(NotificationEventType.SharedFolderLinked, id, eventDateTime)
        {
            OwnerName = ownerName;
            ServerPath = serverPath;
            LocalPath = localPath;
            PermissionLevel = permissionLevel;
        }

        public string OwnerName { get; private set; }

        public ServerPath ServerPath { get; private set; }

        public LocalPath LocalPath { get; private set; }

        public PermissionLevel PermissionLevel { get; private set; }

        public bool IsSyncEnabled { get; private set; }

        public override string ToString()
        {
            // PermissionLevel is formatted through the enum's own ToString.
            return string.Format("Type: {0}, LocalPath: {1}, ServerPath: {2}, PermissionLevel:{3}", NotificationEventType, LocalPath, ServerPath, PermissionLevel);
        }
    }
}
