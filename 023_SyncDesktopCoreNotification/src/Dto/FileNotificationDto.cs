/*
 * Carries a notification about a local file that was created or modified. The constructor folds
 * the file-level type into the shared event type, and the original value is kept as well.
 */
using System;
using System.Net.Mime;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Notification.Dto
{
    public class FileNotificationDto : LocalItemNotificationDto
    {
        /// <summary>
        /// Created maps to FileCreated, and any other value (here Modified) maps to FileModified.
        /// </summary>
        public FileNotificationDto(Guid id, DateTime eventDateTime, LocalPath localPath, ServerPath serverPath, FileNotificationType notificationType, string userName, bool isSyncEnabled)
            : base(
                notificationType == FileNotificationType.Created ? NotificationEventType.FileCreated : NotificationEventType.FileModified,
                id, 
                eventDateTime,
                localPath,
                serverPath,
                userName,
                isSyncEnabled)
        {
            NotificationType = notificationType;
        }

        /// <summary>
        /// Kept alongside NotificationEventType, which already encodes the same choice.
        /// </summary>
        public FileNotificationType NotificationType { get; private set; }

        public override string ToString()
        {
            return string.Format("Type: {0}, LocalPath: {1}, ServerPath: {2}", NotificationEventType, LocalPath, ServerPath);
        }
    }
}
