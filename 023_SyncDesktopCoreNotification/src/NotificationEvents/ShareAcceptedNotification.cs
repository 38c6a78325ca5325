/*
 * Notification that a shared folder has been linked, with the type SharedFolderLinked. It records
 * the permission level and where the folder sits both locally and on the server.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Notification.Dto;

namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public class ShareAcceptedNotification : RevisionedItemNotification
    {
        /// <summary>
        /// Unlike the file-system notifications, this one rejects a null local path. The permission
        /// level is stored as given.
        /// </summary>
        public ShareAcceptedNotification(Guid id, DateTime dateTime, GuidIdentity userIdentity, PermissionLevel permissionLevel,
            ServerPath serverPath, LocalPath localPath, long revision, NotificationEventState notificationEventState = NotificationEventState.Pending)
            : base(NotificationEventType.SharedFolderLinked, id, notificationEventState, dateTime, userIdentity, serverPath, revision)
        {
            Guard.NotNull(localPath, "localPath");

            PermissionLevel = permissionLevel;
            LocalPath = localPath;
        }

        public LocalPath LocalPath { get; private set; }

        public PermissionLevel PermissionLevel { get; private set; }

        /// <summary>
        /// The DTO includes the permission level and the acting user's display name, which is
        /// looked up by identity.
        /// </summary>
        public override NotificationDto ConvertToDto(IOrganizationManager organizationManager)
        {
            return new ShareAcceptedNotificationDto(Id, DateTime, ServerPath, LocalPath, PermissionLevel,
                organizationManager.GetUserDisplayNameById(UserIdentity));
        }
    }
}
