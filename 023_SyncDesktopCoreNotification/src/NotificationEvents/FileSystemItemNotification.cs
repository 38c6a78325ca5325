/*
 * Shared base for file and folder notifications. It adds the local path and whether sync is
 * enabled to the revisioned item data, and both values are fixed at construction.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public abstract class FileSystemItemNotification : RevisionedItemNotification
    {
        protected FileSystemItemNotification(NotificationEventType notificationEventType, Guid id, NotificationEventState notificationEventState, DateTime dateTime, LocalPath localPath,
            ServerPath serverPath, GuidIdentity userIdentity, bool isSyncEnabled, long revision)
            : base(notificationEventType, id, notificationEventState, dateTime, userIdentity, serverPath, revision)
        {
            IsSyncEnabled = isSyncEnabled;
            LocalPath = localPath;
        }

        public bool IsSyncEnabled
        {
            get; private set;
        }

        public LocalPath LocalPath
        {
            get; private set;
        }

        /// <summary>
        /// Appends the local path and sync flag to the base text, so each level of the hierarchy
        /// adds its own fields to the string.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, LocalPath: {1}, IsSyncEnabled: {2}", base.ToString(), LocalPath, IsSyncEnabled);
        }
    }
}
