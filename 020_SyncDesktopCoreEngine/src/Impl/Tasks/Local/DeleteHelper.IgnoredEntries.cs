#region Using Directives

using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;

#endregion

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    internal sealed partial class DeleteHelper
    {
        /// <summary>
        /// Deletes the entries of the folder that sync ignores, so that the folder can be deleted when nothing else is left in it.
        /// </summary>
        private void DeleteIgnoredEntries(LocalPath folderPath)
        {
            foreach (FileSystemEntryInfo entry in fileSystem.GetFolderEntires(folderPath))
            {
                LocalPath entryPath = LocalPath.Create(entry.Path);
                if (entry is FolderInfo)
                {
                    if (fileSystemEntryFilter.ShouldIgnoreFolder(entryPath))
                    {
                        fileSystem.DeleteFolder(entryPath, DeleteFolderOption.Recursive);
                    }
                }
                else if (fileSystemEntryFilter.ShouldIgnoreFile(entryPath))
                {
                    fileSystem.DeleteFile(entryPath, false);
                }
            }
        }
    }
}
