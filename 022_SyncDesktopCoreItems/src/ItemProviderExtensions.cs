/*
 * Looks up mapped folders and files by local path, by server path within a filespace, or by
 * effective server path: each helper builds the matching key with the right entry type and asks
 * the provider for the mapped item.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items
{
    public static class ItemProviderExtensions
    {
        public static FolderDto FindMappedFolder(this IItemProvider itemProvider,
            LocalPath localPath)
        {
            Guard.NotNull(localPath, nameof(localPath));

            // The as cast turns a result that is not a FolderDto into null, so a null here does
            // not show whether anything was mapped.
            return itemProvider.FindMappedItem(localPath.GetFolderLocalKey()) as FolderDto;
        }

        public static FolderDto FindMappedFolder(this IItemProvider itemProvider,
            ServerPath serverPath, ServerPath filespacePath)
        {
            Guard.NotNull(serverPath, nameof(serverPath));
            Guard.NotNull(filespacePath, nameof(filespacePath));

            return itemProvider.FindMappedItem(serverPath.GetFolderServerKey(filespacePath)) as FolderDto;
        }

        public static FolderDto FindMappedFolderByEffectiveServerPath(this IItemProvider itemProvider,
            ServerPath effectiveServerPath)
        {
            Guard.NotNull(effectiveServerPath, nameof(effectiveServerPath));

            // Keys on the effective server path alone, with no filespace path, unlike the
            // server-path lookup above.
            return itemProvider.FindMappedItem(
                itemKey: new EffectiveServerPathItemKey(effectiveServerPath, FileSystemEntryType.Folder)
            ) as FolderDto;
        }

        public static FileDto FindMappedFile(this IItemProvider itemProvider,
            LocalPath localPath)
        {
            Guard.NotNull(localPath, nameof(localPath));

            // File variant: the key carries the file entry type and the result is cast to FileDto,
            // null when it is anything else.
            return itemProvider.FindMappedItem(localPath.GetFileLocalKey()) as FileDto;
        }

        public static FileDto FindMappedFile(this IItemProvider itemProvider,
            ServerPath serverPath, ServerPath filespacePath)
        {
            Guard.NotNull(serverPath, nameof(serverPath));
            Guard.NotNull(filespacePath, nameof(filespacePath));

            return itemProvider.FindMappedItem(serverPath.GetFileServerKey(filespacePath)) as FileDto;
        }

        public static FileDto FindMappedFileByEffectiveServerPath(this IItemProvider itemProvider,
            ServerPath effectiveServerPath)
        {
            Guard.NotNull(effectiveServerPath, nameof(effectiveServerPath));

            return itemProvider.FindMappedItem(
                itemKey: new EffectiveServerPathItemKey(effectiveServerPath, FileSystemEntryType.File)
            ) as FileDto;
        }
    }
}
