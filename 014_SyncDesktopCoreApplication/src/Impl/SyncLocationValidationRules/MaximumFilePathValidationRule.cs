/*
 * Rejects a sync folder whose path would push the app's own data folder inside it past the shell
 * path-length limit.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public class MaximumFilePathValidationRule : ILocalPathValidationRule
    {
        private readonly IFileSystem fileSystem;

        /// <summary>
        /// Computed once per type from the relative name of the data folder placed in each mapped
        /// folder.
        /// </summary>
        private static readonly int RelativeApplicationDataFolderPathLength = SpecialFileNames.UserDataInMappedFolder.Length;

        public MaximumFilePathValidationRule(IFileSystem fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");

            this.fileSystem = fileSystem;
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            // For example, a 200-character sync path and a 20-character data folder name are
            // tested as 220 against the limit.
            return !fileSystem.DoesShellPathLengthExceedLimit(localPath.Length + RelativeApplicationDataFolderPathLength);
        }
    }
}
