/*
 * Maps file notifications to and from NotificationEvents rows. Reading rebuilds a FileNotification
 * from the common and file-system columns plus FileNotificationType, and writing adds that column
 * after the inherited ones.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl.Repository.DbStrategies
{
    internal class FileNotificationDbHelper : FileSystemItemNotificationDbHelper<FileNotification>
    {
        public override NotificationEvent ReadNotificationEvent(DataReaderWrapper dataReaderWrapper)
        {
            // Each row read is marked IsSaved because it came from the table. State is read as
            // long and FileNotificationType as int before the enum casts.
            return new FileNotification(
                dataReaderWrapper.GetValue<Guid>("ID"),
                dataReaderWrapper.GetDateTime("Revision"),
                new GuidIdentity(dataReaderWrapper.GetValue<Guid>("UserId")),
                LocalPath.Create(dataReaderWrapper.GetValue<string>("LocalPath")),
                new ServerPath(dataReaderWrapper.GetValue<string>("ServerPath")),
                (FileNotificationType)dataReaderWrapper.GetValue<int>("FileNotificationType"),
                dataReaderWrapper.GetValue<bool>("IsSyncEnabled"),
                0,
                (NotificationEventState)dataReaderWrapper.GetValue<long>("State"))
                {
                    IsSaved = true, 
                };
        }

        protected override void AddColumnsToCommand(FileNotification notificationEvent, DbInsertOrReplaceCommand command)
        {
            base.AddColumnsToCommand(notificationEvent, command);
            // Stores the Created or Modified subtype, which the reader casts back from int.
            command.AddColumn("FileNotificationType", notificationEvent.NotificationType);
        }
    }
}
