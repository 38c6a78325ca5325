/*
 * Carries an invitation to a shared folder, with owner, permission level and a server path but no
 * local path. Its type is always InvitationToSharedFolder.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;

namespace Sync.Desktop.Core.Notification.Dto
{
    public class ShareInvitationNotificationDto : NotificationDto
    {
        public ShareInvitationNotificationDto(Guid id, DateTime eventDateTime, PermissionLevel permissionLevel,
            ServerPath serverPath, string ownerName)
            : base(NotificationEventType.InvitationToSharedFolder, id, eventDateTime)
        {
            PermissionLevel = permissionLevel;
            ServerPath = serverPath;
            OwnerName = ownerName;
        }

        public PermissionLevel PermissionLevel { get; private set; }

        public ServerPath ServerPath { get; private set; }

        public string OwnerName { get; private set; }

        public override string ToString()
        {
            // The text omits LocalPath because this DTO has none, and shows type, server path and
            // permission level instead.
            return string.Format("Type: {0}, ServerPath: {1}, PermissionLevel:{2}", NotificationEventType, ServerPath, PermissionLevel);
        }
    }
}
