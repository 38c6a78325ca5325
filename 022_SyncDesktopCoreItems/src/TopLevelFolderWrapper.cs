using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items
{
    /// <summary>A top-level folder of the user's file space with its display name and whether the policy syncs it.</summary>
    public class TopLevelFolderWrapper
    {
        public TopLevelFolderWrapper(TopLevelFoldersName topLevelFolderName, string folderName, FolderDto folder, bool isFolderSyncedByPolicy)
        {
            TopLevelFolderName = topLevelFolderName;
            FolderName = folderName;
            Folder = folder;
            IsFolderSyncedByPolicy = isFolderSyncedByPolicy;
        }

        public TopLevelFoldersName TopLevelFolderName { get; private set; }

        public string FolderName { get; private set; }

        public FolderDto Folder { get; private set; }

        public bool IsFolderSyncedByPolicy { get; private set; }
    }
}
