using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Storage.Impl;

namespace Sync.Desktop.Core.Storage
{
    public interface IFileManager : IInternalStorageEventSource
    {
        bool FolderExists(ServerPath path);

        /// <summary>
        /// Creates the folder specified on the filespace path
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="fileSpacePath">The file space path.</param>
        /// <returns>
        /// The new folder revision.
        /// </returns>
        long CreateFolder(ServerPath path, ServerPath fileSpacePath);

        string GetAvailableName(ServerPath initialPath, FileSystemEntryType itemType);

        void LockFile(ServerPath path, ServerPath fileSpacePath);

        void UnlockFile(ServerPath path, ServerPath fileSpacePath);
        
        void RequestFileUnlock(ServerPath path, ServerPath fileSpacePath);

        /// <summary>
        /// Gets the previous versions of a file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// A object containing information about file previous versions.
        /// </returns>
        ClientFileVersionsInfo GetFileVersions(ServerPath path);
    }
}
