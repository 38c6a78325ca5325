/*
 * Builds the key NotificationMap uses to look up item notifications, from the server path and
 * event type, after a null check on the notification.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl
{
    internal static class NotificationExtensions
    {
        public static NotificationKey GetNotificationKey(this ItemNotification itemNotificationEvent)
        {
            Guard.NotNull(itemNotificationEvent, "itemNotificationEvent");

            return new NotificationKey(itemNotificationEvent.ServerPath, itemNotificationEvent.NotificationEventType);
        }
    }
}
