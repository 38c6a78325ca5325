/*
 * Event data naming which kind of change happened to the notification list, as a
 * NotificationListChangeType.
 */
namespace Sync.Desktop.Core.Notification.EventArgs
{
    using System;

    public class NotificationListChangedEventArgs : NotificationManagerEventArgs
    {
        public NotificationListChangedEventArgs(NotificationListChangeType eventType)
        {
            this.NotificationListChangeType = eventType;
        }

        public NotificationListChangeType NotificationListChangeType { get; private set; }
    }
}
