/*
 * Accept-or-ignore decision passed to ProcessSharingInvitationAction.
 */
namespace Sync.Desktop.Core.Notification.Impl
{
    public enum ShareInvitationProcessAction
    {
        Accept,
        Ignore
    }
}
