/*
 * Passes a local path only when the drive holding it reports IsFixed.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public class TargetDriveIsNotFixedValidationRule : ILocalPathValidationRule
    {
        private readonly IFileSystem fileSystem;

        public TargetDriveIsNotFixedValidationRule(IFileSystem fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");

            this.fileSystem = fileSystem;
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            // A drive that is not fixed makes the path invalid.
            return fileSystem.GetDriveInfo(localPath).IsFixed;
        }
    }
}
