/*
 * Notification for a file created or modified on the server. It carries the local and server
 * paths, the sync flag and the revision, and it converts to a DTO that includes the acting user's
 * display name.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Notification.Dto;

namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public class FileNotification : FileSystemItemNotification
    {
        /// <summary>
        /// Created maps to the FileCreated event type, and every other FileNotificationType value
        /// maps to FileModified. New notifications start Pending unless a state is given.
        /// </summary>
        public FileNotification(Guid id, DateTime dateTime, GuidIdentity userIdentity, LocalPath localPath, ServerPath serverPath,
            FileNotificationType notificationType, bool isSyncEnabled, long revision, NotificationEventState notificationEventState = NotificationEventState.Pending)
            : base(notificationType == FileNotificationType.Created ? NotificationEventType.FileCreated : NotificationEventType.FileModified,
                id, notificationEventState, dateTime, localPath, serverPath, userIdentity, isSyncEnabled, revision)
        {
            NotificationType = notificationType;
        }

        public FileNotificationType NotificationType { get; private set; }

        public override NotificationDto ConvertToDto(IOrganizationManager organizationManager)
        {
            return new FileNotificationDto(Id, DateTime, LocalPath, ServerPath, NotificationType, organizationManager.GetUserDisplayNameById(UserIdentity), IsSyncEnabled);
        }
    }
}
