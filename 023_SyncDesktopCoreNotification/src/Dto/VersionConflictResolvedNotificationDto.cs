/*
 * Carries a notification that a local item's version conflict was resolved. The constructor fixes
 * its type to VersionConflictResolved, and it adds no fields to the local-item base.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Notification.Dto
{
    public class VersionConflictResolvedNotificationDto : LocalItemNotificationDto
    {
        public VersionConflictResolvedNotificationDto(Guid id, DateTime eventDateTime, LocalPath localPath, ServerPath serverPath, string userName, bool isSyncEnabled)
            : base(NotificationEventType.VersionConflictResolved, id, eventDateTime, localPath, serverPath, userName, isSyncEnabled)
        { }

        public override string ToString()
        {
            return string.Format("Type: {0}, LocalPath: {1}, ServerPath: {2}", NotificationEventType, LocalPath, ServerPath);
        }
    }
}
