/*
 * Names the five states a notification event can take.
 */
namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public enum NotificationEventState
    {
        Pending,
        Ready,
        Cancelled,
        Outdated,
        BeingProcessed
    }
}
