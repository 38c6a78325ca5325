/*
 * Probes a candidate sync folder by touching the disk. A missing folder is created, write access
 * inside it is tested, and a folder created only for this probe is deleted again. Any exception
 * during creation makes the check fail, while cleanup failures are only logged and leave the
 * result unchanged.
 */
using System;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    /// <summary>
    /// Indicates if sync folder is available for mapping.
    /// </summary>
    /// <remarks>
    /// Sync folder is consider to be available if it exists or can be created and sub-folder or file can be created inside it.
    /// </remarks>
    public class SyncFolderPathAvailableValidationRule : ILocalPathValidationRule
    {
        private readonly IFileSystem fileSystem;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public SyncFolderPathAvailableValidationRule(IFileSystem fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");

            this.fileSystem = fileSystem;
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            return CheckFolderAvailability(localPath);
        }

        private bool CheckFolderAvailability(string syncLocationPath)
        {
            // Records whether this check created the folder, so a folder that already existed is
            // never deleted here.
            var folderJustCreated = false;
            if (!fileSystem.FolderExists(syncLocationPath))
            {
                try
                {
                    fileSystem.CreateFolder(syncLocationPath);
                    folderJustCreated = true;
                }
                catch (Exception)
                {
                    // Any exception from creation means the location is reported as unavailable.
                    // Nothing is left to clean up.
                    return false;
                }
            }

            // Evaluated before the cleanup below, while the folder is known to exist.
            var isSyncFolderAvailable = fileSystem.CanCreateSubfoldersAndFilesInFolder(syncLocationPath);

            if (folderJustCreated)
            {
                try
                {
                    // Runs only for a folder this check created itself.
                    fileSystem.DeleteFolder(syncLocationPath, DeleteFolderOption.Partial);
                }
                catch (Exception ex)
                {
                    // A leftover probe folder is tolerated, and the availability result already
                    // computed is still returned.
                    Logger.WarnException(ex, "Could not clean up folder after availability check. Remap via Move to {0} is not available.", syncLocationPath);
                }
            }

            return isSyncFolderAvailable;
        }
    }
}
