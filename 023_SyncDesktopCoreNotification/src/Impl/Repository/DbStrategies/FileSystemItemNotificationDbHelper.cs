/*
 * Shared write logic for notifications about local items. After the base columns it adds user id,
 * local path, server path and the sync flag, so the file and folder helpers inherit all four.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl.Repository.DbStrategies
{
    internal abstract class FileSystemItemNotificationDbHelper<T> : NotificationEventDbHelper<T>
        where T : FileSystemItemNotification
    {
        protected override void AddColumnsToCommand(T notificationEvent, DbInsertOrReplaceCommand command)
        {
            // Calling the base first keeps the common columns in every command.
            base.AddColumnsToCommand(notificationEvent, command);
            command.AddColumn("UserId", notificationEvent.UserIdentity);
            command.AddColumn("LocalPath", notificationEvent.LocalPath);
            command.AddColumn("ServerPath", notificationEvent.ServerPath);
            command.AddColumn("IsSyncEnabled", notificationEvent.IsSyncEnabled);
        }
    }
}
