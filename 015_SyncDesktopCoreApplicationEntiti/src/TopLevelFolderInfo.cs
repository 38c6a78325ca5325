/*
 * Pairs a top-level folder's name with its local path; both are assigned only in the constructor,
 * as the setters are private.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Application.Entities
{
    public class TopLevelFolderInfo
    {
        public TopLevelFolderInfo(TopLevelFoldersName folderName, string folderLocalPath)
        {
            FolderName = folderName;
            FolderLocalPath = folderLocalPath;
        }

        public TopLevelFoldersName FolderName { get; private set; }

        public string FolderLocalPath { get; private set; }
    }
}
