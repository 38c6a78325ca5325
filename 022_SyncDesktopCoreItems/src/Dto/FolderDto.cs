using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Dto
{
	/// <summary>Represents <see cref="IFolder"/>'s specific DTO class.</summary>
    public class FolderDto : ItemDto<FolderVersionDto, FolderMetadata>
    {
        public bool DoesAnyDescendantNeedSync { get; set; }

        public bool IsAnyDescendantInProcess { get; set; }

        public MappingDto Mapping { get; set; }

        /// <summary>The path of the link when the folder is a linked folder; otherwise <c>null</c>.</summary>
        public ServerPath LinkPath { get; set; }

        /// <summary>The server revision when the folder is a file space.</summary>
        public long? FileSpaceServerRevision { get; set; }

        public bool IsLinkedFolder => LinkPath != null;

        public override FileSystemEntryType GetFileSystemEntryType() => FileSystemEntryType.Folder;
    }
}
