/*
 * Maps folder notifications to NotificationEvents rows. Writing needs nothing beyond the inherited
 * file-system columns, so only reading is overridden.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl.Repository.DbStrategies
{
    internal class FolderNotificationDbHelper : FileSystemItemNotificationDbHelper<FolderNotification>
    {
        public override NotificationEvent ReadNotificationEvent(DataReaderWrapper dataReaderWrapper)
        {
            // Rebuilds a FolderNotification from ID, Revision, UserId, both paths, IsSyncEnabled
            // and State. PermissionLevel and FileNotificationType are ignored, since folder writes
            // never set them.
            return new FolderNotification(
                dataReaderWrapper.GetValue<Guid>("ID"),
                dataReaderWrapper.GetDateTime("Revision"),
                new GuidIdentity(dataReaderWrapper.GetValue<Guid>("UserId")),
                LocalPath.Create(dataReaderWrapper.GetValue<string>("LocalPath")),
                new ServerPath(dataReaderWrapper.GetValue<string>("ServerPath")),
                dataReaderWrapper.GetValue<bool>("IsSyncEnabled"),
                0,
                (NotificationEventState)dataReaderWrapper.GetValue<long>("State"))
                {
                    // Marks the loaded event as already persisted.
                    IsSaved = true, 
                };
        }
    }
}
