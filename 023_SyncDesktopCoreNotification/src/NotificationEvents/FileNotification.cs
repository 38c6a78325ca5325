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
        public FileNotificationType NotificationType { get; private set; }

        public override NotificationDto ConvertToDto(IOrganizationManager organizationManager)
        {
            return new FileNotificationDto(Id, DateTime, LocalPath, ServerPath, NotificationType, organizationManager.GetUserDisplayNameById(UserIdentity), IsSyncEnabled);
        }
    }
}
