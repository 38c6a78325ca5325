/*
 * Event data holding a stored notification event entity rather than a DTO. It derives directly
 * from System.EventArgs, not from the manager base.
 */
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.EventArgs
{
    public class NotificationOutdatedEventArgs : System.EventArgs
    {
        public NotificationOutdatedEventArgs(NotificationEvent notificationEvent)
        {
            NotificationEvent = notificationEvent;
        }

        public NotificationEvent NotificationEvent { get; private set; }
    }
}
