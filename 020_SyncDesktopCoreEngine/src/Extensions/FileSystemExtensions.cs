/*
 * Exposes a file's info only when the file exists and the file system returns a non-null info
 * object, folding both checks into one TryGet-style call.
 */
using FileInfo = Sync.Desktop.Core.Common.IO.FileInfo;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Engine.Extensions
{
    internal static class FileSystemExtensions
    {
        public static bool TryGetFileInfo(this IFileSystem fileSystem, LocalPath localPath, out FileInfo fileInfo)
        {
            // Set first so the out value is null on every path that returns false.
            fileInfo = null;

            if (fileSystem.FileExists(localPath))
            {
                fileInfo = fileSystem.GetFileInfo(localPath);
                if (fileInfo != null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
