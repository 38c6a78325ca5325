/*
 * Kinds of notification list change reported by NotificationListChangedEventArgs.
 */
namespace Sync.Desktop.Core.Notification
{
    public enum NotificationListChangeType
    {
        Regular,

        IsSynced,

        ShareInvitation,
    }
}
