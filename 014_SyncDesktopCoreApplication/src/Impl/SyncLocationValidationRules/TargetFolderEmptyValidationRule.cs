/*
 * Accepts a sync target only when it is absent or an empty folder.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public class TargetFolderEmptyValidationRule : ILocalPathValidationRule
    {
        private readonly IFileSystem fileSystem;

        public TargetFolderEmptyValidationRule(IFileSystem fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");

            this.fileSystem = fileSystem;
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            // A folder that does not exist counts as valid. Because || short-circuits,
            // IsFolderEmpty is reached only for existing folders.
            return !fileSystem.FolderExists(localPath) || fileSystem.IsFolderEmpty(localPath);
        }
    }
}
