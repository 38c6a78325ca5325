/*
 * Passed to IFileSystem.DeleteFolder to choose how a folder and its contents are removed.
 */
namespace Sync.Desktop.Core.Common.IO
{
    public enum DeleteFolderOption
    {
        ThrowIfNonEmpty,
        SendToRecycleBin,
        DeletePermanently,
        None,
        Recursive,
        RemoveIfEmpty,
        Partial,
        RecurseSubfoldersSucceedIfNonEmpty
    }
}
