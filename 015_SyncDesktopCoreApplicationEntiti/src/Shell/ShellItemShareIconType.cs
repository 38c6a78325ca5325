/*
 * Share icon choices for a shell item, with None as the zero default.
 */
namespace Sync.Desktop.Core.Application.Entities.Shell
{
    public enum ShellItemShareIconType
    {
        None,
        InternalShare,
        InternalShareView,
        OwnSharedFolder,
        SharedFolderSharedWithMe
    }
}
