using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Storage
{
    public interface ISharingManager : IInternalStorageEventSource
    {
        void  StopInternalSharing(ServerPath path);
        
        /// <summary>
        /// Links a share with specified entry.
        /// </summary>
        /// <param name="targetPath">Server path of the shared entry.</param>
        /// <param name="fileSpacePath">Server path of the root folder of the user filespace.</param>
        void LinkSharedFolder(ServerPath targetPath, ServerPath fileSpacePath);

        void LeaveInternalShare(ServerPath path, ServerPath linkPath);

        void DeleteLink(ServerPath linkPath, ServerPath targetPath, ServerPath fileSpacePath, bool localFolderDeleted = false);

        void IgnoreShare(ServerPath path);
    }
}
