/*
 * Sync icon choices for a shell item, with None as the zero default.
 */
namespace Sync.Desktop.Core.Application.Entities.Shell
{
    public enum ShellItemSyncIconType
    {
        None,
        Synced,
        Syncing,
        Ignored,
        Normal,
        Ignore
    }
}
