/*
 * Reads and sets the share icon type for a folder given as a LocalPath.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities.Shell;

namespace Sync.Desktop.Core.Application.Shell
{
    public interface IShareIconManager
    {
        ShareIconType GetIcon(LocalPath folderPath);

        void SetIcon(LocalPath folderPath,
                     ShareIconType iconType);
    }
}
