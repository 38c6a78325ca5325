/*
 * Abstract base for notification DTOs about an item with both a local and a server path. It adds
 * the path pair, a user name and a sync flag to the common id, time and type.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Desktop.Core.Notification.Dto
{
    public abstract class LocalItemNotificationDto : NotificationDto
    {
        /// <summary>
        /// Values are stored exactly as given, and no argument is checked here, so null paths pass
        /// through.
        /// </summary>
        protected LocalItemNotificationDto(
            NotificationEventType notificationEventType,
            Guid id,
            DateTime eventDateTime,
            LocalPath localPath,
            ServerPath serverPath, 
            string userName,
            bool isSyncEnabled)
            : base(notificationEventType, id, eventDateTime)
        {
            UserName = userName;
            LocalPath = localPath;
            ServerPath = serverPath;
            IsSyncEnabled = isSyncEnabled;
        }

        public LocalPath LocalPath { get; private set; }

        public ServerPath ServerPath { get; private set; }

        public string UserName { get; private set; }

        public bool IsSyncEnabled { get; private set; }   
    }
}
