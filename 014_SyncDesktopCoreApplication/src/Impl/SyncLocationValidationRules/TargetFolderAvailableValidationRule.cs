/*
 * Passes a path only when the file system reports that subfolders and files can be created in it.
 * Unlike the availability rule, it neither creates nor removes the folder.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    /// <summary>
    /// Indicates if user has right to create sub-folder or file inside target folder.
    /// </summary>
    public class TargetFolderAvailableValidationRule : ILocalPathValidationRule
    {
        private readonly IFileSystem fileSystem;

        public TargetFolderAvailableValidationRule(IFileSystem fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");

            this.fileSystem = fileSystem;
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            // The file-system abstraction alone decides the outcome, including for a folder that
            // does not exist.
            return fileSystem.CanCreateSubfoldersAndFilesInFolder(localPath);
        }
    }
}
