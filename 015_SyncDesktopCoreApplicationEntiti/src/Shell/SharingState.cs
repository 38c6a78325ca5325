/*
 * Sharing states of an item, from not shared to shared with me.
 */
namespace Sync.Desktop.Core.Application.Entities.Shell
{
    public enum SharingState
    {
        NotShared,
        SharedToCurrentUser,
        HasAnyPermissions,
        Shared,
        SharedWithMe
    }
}
