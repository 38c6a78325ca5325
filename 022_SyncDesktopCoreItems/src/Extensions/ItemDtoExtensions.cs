/*
 * Maps an item DTO to its file-system entry kind by runtime type: FileDto gives File, FolderDto
 * gives Folder, and any other subtype throws with "Invalid item type."
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Extensions
{
    public static class ItemDtoExtensions
    {
        public static FileSystemEntryType GetFileSystemEntryType(this ItemDto itemDto)
        {
            Guard.NotNull(itemDto, "itemDto");

            return Switch<FileSystemEntryType>
                .OnType(itemDto)
                .Case<FileDto>(fileDto => FileSystemEntryType.File)
                .Case<FolderDto>(folderDto => FileSystemEntryType.Folder)
                .OtherwiseThrow("Invalid item type.")
                .Result;
        }
    }
}
