/*
 * Maps shared-folder-linked notifications to NotificationEvents rows. Beyond the common columns it
 * writes user id, permission level, server path and local path, and leaves IsSyncEnabled and
 * FileNotificationType unset.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl.Repository.DbStrategies
{
    internal class ShareAcceptedNotificationDbHelper : NotificationEventDbHelper<ShareAcceptedNotification>
    {
        public override NotificationEvent ReadNotificationEvent(DataReaderWrapper dataReaderWrapper)
        {
            // PermissionLevel is read as int, narrowed to byte and then cast, as for invitations.
            // LocalPath is built through LocalPath.Create, while ServerPath uses its constructor.
            return new ShareAcceptedNotification(
                dataReaderWrapper.GetValue<Guid>("ID"),
                dataReaderWrapper.GetDateTime("Revision"),
                new GuidIdentity(dataReaderWrapper.GetValue<Guid>("UserId")),
                (PermissionLevel)(byte)dataReaderWrapper.GetValue<int>("PermissionLevel"),
                new ServerPath(dataReaderWrapper.GetValue<string>("ServerPath")),
                LocalPath.Create(dataReaderWrapper.GetValue<string>("LocalPath")),
                0,
                (NotificationEventState)dataReaderWrapper.GetValue<long>("State"))
                {
                    // Loaded events are flagged as already saved.
                    IsSaved = true, 
                };
        }

        /// <summary>
        /// Like the invitation helper, it skips the file-system base, so IsSyncEnabled is not
        /// written even though the local path is.
        /// </summary>
        protected override void AddColumnsToCommand(ShareAcceptedNotification notificationEvent, DbInsertOrReplaceCommand command)
        {
            base.AddColumnsToCommand(notificationEvent, command);
            command.AddColumn("UserId", notificationEvent.UserIdentity);
            command.AddColumn("PermissionLevel", notificationEvent.PermissionLevel);
            command.AddColumn("ServerPath", notificationEvent.ServerPath);
            command.AddColumn("LocalPath", notificationEvent.LocalPath);
        }
    }
}
