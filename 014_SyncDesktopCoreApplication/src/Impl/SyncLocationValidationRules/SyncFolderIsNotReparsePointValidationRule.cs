/*
 * Rejects a sync folder that exists as a reparse point on the file system.
 */
using System.IO;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public class SyncFolderIsNotReparsePointValidationRule : ILocalPathValidationRule
    {
        private readonly IFileSystem fileSystem;

        public SyncFolderIsNotReparsePointValidationRule(IFileSystem fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");

            this.fileSystem = fileSystem;
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            var folderInfo = fileSystem.GetFolderInfo(localPath);
            // A null folder info counts as valid. Only a set ReparsePoint attribute, as carried by
            // junctions, symbolic links and mount points, fails the check.
            if (folderInfo != null && ((folderInfo.Attributes & FileAttributes.ReparsePoint) != 0))
                return false;

            return true;
        }
    }
}
