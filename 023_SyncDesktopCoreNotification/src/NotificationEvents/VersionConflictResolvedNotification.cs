/*
 * Notification that a version conflict was resolved. It derives from ItemNotification directly, so
 * it has no revision or user, and NotificationMap's revision tie-break never applies to it.
 */
using System;

using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Notification.Dto;

namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public class VersionConflictResolvedNotification : ItemNotification
    {
        public VersionConflictResolvedNotification(Guid id, DateTime dateTime, LocalPath localPath,
            ServerPath serverPath, bool isSyncEnabled, NotificationEventState notificationEventState = NotificationEventState.Pending)
            : base(NotificationEventType.VersionConflictResolved, id, notificationEventState, dateTime, serverPath)
        {
            LocalPath = localPath;
            IsSyncEnabled = isSyncEnabled;
        }

        public LocalPath LocalPath { get; set; }

        public bool IsSyncEnabled { get; set; }

        /// <summary>
        /// Unlike the other types, this DTO is built without calling the organization manager and
        /// passes a fixed string literal instead.
        /// </summary>
        public override NotificationDto ConvertToDto(IOrganizationManager organizationManager)
        {
            return new VersionConflictResolvedNotificationDto(Id, DateTime, LocalPath, ServerPath, "NLNLM", IsSyncEnabled);
        }
    }
}
