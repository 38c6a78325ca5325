/*
 * Lists the setup step kinds; None is the first, default value.
 */
namespace Sync.Desktop.Mac
{
    public enum SetupStep
    {
        None,
        SelectFileSyncLocation,
        FoldersToSync,
        ClientCategory
    }
}
