/*
 * Event data carrying one notification DTO, together with a flag saying whether other
 * notifications exist alongside it.
 */
using System;
using Sync.Desktop.Core.Notification.Dto;

namespace Sync.Desktop.Core.Notification.EventArgs
{
    public class NotificationEventArgs : System.EventArgs
    {
        public NotificationEventArgs(NotificationDto notificationEvent, bool hasOtherNotifications)
        {
            NotificationEvent = notificationEvent;
            HasOtherNotifications = hasOtherNotifications;
        }

        public NotificationDto NotificationEvent { get; private set; }

        public bool HasOtherNotifications { get; private set; }
    }
}
