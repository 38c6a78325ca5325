/*
 * Prepares a sync folder, optionally copying a user guide into it, and registers or unregisters
 * its link in the file manager.
 */
namespace Sync.Desktop.Core.Application.Shell
{
    public interface ISyncFolderManager
    {
        void PrepareSyncFolder(string path, bool shouldCopyUserGuide);

        void RegisterLinkInFileManager(string syncFolderPath);

        void UnregisterLinkInFileManager(string syncFolderPath);
    }
}
