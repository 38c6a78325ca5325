/*
 * Kinds of notification, stored as TINYINT by position, so reordering the members changes the
 * stored meaning.
 */
namespace Sync.Desktop.Core.Notification
{
    public enum NotificationEventType
    {
        FileModified,

        FolderCreated,

        InvitationToSharedFolder,

        SharedFolderLinked,

        FileCreated,

        VersionConflictResolved,
    }
}
