/*
 * Empty shared base for the list-changed and invitation-failure event data.
 */
namespace Sync.Desktop.Core.Notification.EventArgs
{
    public class NotificationManagerEventArgs : System.EventArgs
    {
    }
}
