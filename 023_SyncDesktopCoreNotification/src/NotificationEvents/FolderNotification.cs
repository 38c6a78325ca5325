/*
 * Notification for a folder creation. The event type is always FolderCreated, and every other
 * argument is passed unchanged to the file-system base.
 */
using System;

using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Notification.Dto;

namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public class FolderNotification : FileSystemItemNotification
    {
        public FolderNotification(Guid id, DateTime dateTime, GuidIdentity userIdentity, LocalPath localPath,
            ServerPath serverPath, bool isSyncEnabled, long revision, NotificationEventState notificationEventState = NotificationEventState.Pending)
            : base(NotificationEventType.FolderCreated, id, notificationEventState, dateTime, localPath,
                serverPath, userIdentity, isSyncEnabled, revision)
        {
        }

        /// <summary>
        /// Takes the same DTO inputs as a file notification without the created/modified type, and
        /// looks up the user's display name through the organization manager.
        /// </summary>
        public override NotificationDto ConvertToDto(IOrganizationManager organizationManager)
        {
            return new FolderNotificationDto(Id, DateTime, LocalPath, ServerPath, organizationManager.GetUserDisplayNameById(UserIdentity), IsSyncEnabled);
        }
    }
}
