/*
 * Declares file and folder ignore checks, each overloaded for server and local paths, plus whether
 * a local folder can be mapped.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Configuration
{
    public interface IFileSystemEntryFilter
    {
        bool ShouldIgnoreFile(ServerPath serverPath);
        bool ShouldIgnoreFolder(ServerPath serverPath);

        bool ShouldIgnoreFile(LocalPath localPath);
        bool ShouldIgnoreFolder(LocalPath localPath);

        bool CanMapFolder(LocalPath localPath);
    }
}
