/*
 * GetIcon returns ShareIconType.None for every folder path, and SetIcon ignores its arguments, so
 * an icon passed to SetIcon is never reported back by GetIcon.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities.Shell;
using Sync.Desktop.Core.Common.Services.Impl;

namespace Sync.Desktop.Core.Application.Shell.Impl
{
    public class DefaultShareIconManager : Service, IShareIconManager
    {
        public ShareIconType GetIcon(LocalPath folderPath)
        {
            return ShareIconType.None;
        }

        public void SetIcon(LocalPath folderPath, ShareIconType iconType)
        {
        }
    }
}
