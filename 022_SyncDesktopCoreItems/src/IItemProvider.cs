/*
 * Declares the read-only query side of the item store: counts, file-space revisions, the states to
 * process, and lookups by ID, key, path, effective path or query. Results are returned as ItemDto,
 * FileDto or FolderDto objects rather than as live entities.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Queries;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items
{
    public interface IItemProvider
    {
        long ItemsCount { get; }

        long GetServerFileSpaceRevision(ServerPath path);

        ItemDto[] GetItemsForTasks(ItemState itemState);
        ItemState[] GetStatesToProcess();
        FileDto[] GetFilesBeingTransferred();
        FolderDto GetTopLevelFolder(TopLevelFoldersName topLevelFoldersName);
        FolderDto GetCurrentUserFileSpace();
        ItemDto FindMappedItem<TPath>(ItemKeyBase<TPath> itemKey) where TPath : Path;
        ItemDto FindItemMappedLocally(LocalPath path);
        ItemDto FindItem(Guid itemID);
        FolderDto FindLinkedFolder(ServerPath path);
        FolderDto[] GetLinkedFolders();
        FileDto[] FindFilesWithProtectedLocalVersion(LocalItemKey folderKey);
        ItemDto[] GetItemsByEffectivePath(ServerPath effectiveServerPath);

        /// <summary>
        /// DoesItemMatch returns only true or false; GetItemIfMatches applies the same ItemState
        /// test and returns the item's ItemDto.
        /// </summary>
        bool DoesItemMatch<TItem>(Guid itemID, IItemQuery<TItem> query) where TItem : class, IItem;
        bool DoesItemMatch<TItem>(Guid itemID, ItemState itemState) where TItem : class, IItem;
        ItemDto GetItemIfMatches<TItem>(Guid itemID, ItemState itemState) where TItem : class, IItem;

        /// <summary>
        /// A server-path lookup also needs the file-space path, whereas a local-path lookup takes
        /// only the path.
        /// </summary>
        ItemDto[] FindItems(LocalPath localPath);
        ItemDto[] FindItems(ServerPath serverPath, ServerPath fileSpacePath);
        ItemDto[] FindItems<T>(IItemQueryWithOptions<T> query) where T : class, IItem ;

        FolderDto[] FindFileSpaces<T>(IItemQuery<T> query) where T : class, IFileSpace;

        int GetItemCount<T>(IItemQueryWithOptions<T> query) where T : class, IItem;
    }
}
