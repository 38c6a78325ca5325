/*
 * Base for notifications tied to a server item. A non-null ServerPath is required because
 * NotificationMap builds its lookup key from it together with the event type, and its comparer
 * reads the path's Identity.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public abstract class ItemNotification : NotificationEvent
    {
        protected ItemNotification(NotificationEventType notificationEventType, Guid id, NotificationEventState notificationEventState, DateTime dateTime, ServerPath serverPath) : base(notificationEventType, id , notificationEventState, dateTime)
        {
            Guard.NotNull(serverPath, "serverPath");

            ServerPath = serverPath;
        }

        public ServerPath ServerPath { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, ServerPath: {1}", base.ToString(), ServerPath);
        }
    }
}
