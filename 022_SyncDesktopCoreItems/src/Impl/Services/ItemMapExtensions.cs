/*
 * Extension methods that look up items and file spaces in an ItemMap by server key, effective
 * server path key, local key, path, item ID or query. Keyed lookups switch on the key's entry type
 * to choose a typed lookup for files or for folders. The generic path lookups narrow the map's raw
 * results with OfType and, for server paths, with a file space match. The "mapped" variants then
 * keep only items whose server or local version reports IsMapped. Query lookups first pick a
 * starting set of items, then pass it to Filter, while the file space helpers combine the current
 * user's file space folder with the map's linked folders.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using System.Collections.Generic;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Desktop.Core.Items.Queries;
    using Sync.Common.Utils.Extensions;
    using System.Linq;

    internal static class ItemMapExtensions
    {
        /// <summary>
        /// Resolves a server key to one mapped item or null. The key's Type decides whether only
        /// files or only folders are considered, so a folder at the path of a file-typed key is not
        /// returned. Any other type value throws ArgumentException.
        /// </summary>
        public static IInternalItem FindMappedItem(this ItemMap map,
            ServerItemKey itemKey)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(itemKey, "itemKey");

            switch (itemKey.Type)
            {
                case FileSystemEntryType.File:
                    return map.FindMappedItem<IInternalFile>(
                        itemKey.Path, itemKey.FileSpacePath);

                case FileSystemEntryType.Folder:
                    return map.FindMappedItem<IInternalFolder>(
                        itemKey.Path, itemKey.FileSpacePath);

                default:
                    throw new ArgumentException("Invalid item type.");
            }
        }

        /// <summary>
        /// Uses the same dispatch as the server-key overload, but the lookup goes through the
        /// effective server path index and is not narrowed to a file space, since only the key's
        /// Path is passed on.
        /// </summary>
        public static IInternalItem FindMappedItem(this ItemMap map,
            EffectiveServerPathItemKey itemKey)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(itemKey, "itemKey");

            switch (itemKey.Type)
            {
                case FileSystemEntryType.File:
                    return map.FindMappedItemByEffectiveServerPath<IInternalFile>(
                        itemKey.Path);

                case FileSystemEntryType.Folder:
                    return map.FindMappedItemByEffectiveServerPath<IInternalFolder>(
                        itemKey.Path);

                default:
                    throw new ArgumentException("Invalid item type.");
            }
        }

        /// <summary>
        /// Ends in the generic local lookup, which uses SingleOrDefault, so two mapped items of the
        /// requested kind at one local path throw InvalidOperationException instead of returning
        /// one.
        /// </summary>
        public static IInternalItem FindMappedItem(this ItemMap map,
            LocalItemKey itemKey)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(itemKey, "itemKey");

            switch (itemKey.Type)
            {
                case FileSystemEntryType.File:
                    return map.FindMappedItem<IInternalFile>(itemKey.Path);

                case FileSystemEntryType.Folder:
                    return map.FindMappedItem<IInternalFolder>(itemKey.Path);

                default:
                    throw new ArgumentException("Invalid item type.");
            }
        }

        /// <summary>
        /// Dispatches on the runtime class of the key to the matching overload above, and a key of
        /// any other ItemKeyBase subclass throws. Map is not guarded here, but each chosen overload
        /// guards it.
        /// </summary>
        public static IInternalItem FindMappedItem<TPath>(this ItemMap map, ItemKeyBase<TPath> itemKey)
            where TPath : Path
        {
            Guard.NotNull(itemKey, "itemKey");

            switch (itemKey)
            {
                case ServerItemKey serverItemKey:
                    return map.FindMappedItem(serverItemKey);
                case LocalItemKey localItemKey:
                    return map.FindMappedItem(localItemKey);
                case EffectiveServerPathItemKey effectiveServerPathItemKey:
                    return map.FindMappedItem(effectiveServerPathItemKey);
                default:
                    throw new ArgumentException("Invalid item key type.");
            }
        }

        /// <summary>
        /// Of the items of type T at this server path within the given file space, returns the
        /// first whose ServerVersion.IsMapped is true. With several mapped matches, whichever
        /// FindItems yields first wins. Null means there is no mapped match.
        /// </summary>
        public static T FindMappedItem<T>(this ItemMap map,
                                      ServerPath path, ServerPath fileSpacePath)
            where T : class, IInternalItem
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(path, "path");
            Guard.NotNull(fileSpacePath, "fileSpacePath");

            return map.FindItems<T>(path, fileSpacePath)
                      .FirstOrDefault(item => item.ServerVersion.IsMapped);
        }

        /// <summary>
        /// Works like the server path lookup but without a file space filter, and several mapped
        /// matches are tolerated, with the first one winning.
        /// </summary>
        public static T FindMappedItemByEffectiveServerPath<T>(this ItemMap map,
                                                               ServerPath path)
            where T : class, IInternalItem
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(path, "path");

            return map.FindItemsByEffectiveServerPath<T>(path)
                      .FirstOrDefault(item => item.ServerVersion.IsMapped);
        }

        /// <summary>
        /// A local path is expected to hold at most one mapped item of type T. SingleOrDefault
        /// returns null when none is mapped and throws when more than one is.
        /// </summary>
        public static T FindMappedItem<T>(this ItemMap map, LocalPath path)
            where T : class, IInternalItem
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(path, "path");

            return map.FindItems<T>(path)
                      .SingleOrDefault(item => item.LocalVersion.IsMapped);
        }

        /// <summary>
        /// Untyped form of the local lookup that covers files and folders together, with the same
        /// at-most-one rule.
        /// </summary>
        public static IInternalItem FindMappedItem(this ItemMap map, 
                                                            LocalPath path)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(path, "path");

            return map.FindItems(path)
                      .SingleOrDefault(item => item.LocalVersion.IsMapped);
        }

        /// <summary>
        /// Unlike FindMappedItem, these overloads return every item that matches the key's path and
        /// type, whether mapped or not.
        /// </summary>
        public static IEnumerable<IInternalItem> FindItems(this ItemMap map, ServerItemKey itemKey)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(itemKey, "itemKey");

            switch (itemKey.Type)
            {
                case FileSystemEntryType.File:
                    return map.FindItems<IInternalFile>(
                        itemKey.Path, itemKey.FileSpacePath);

                case FileSystemEntryType.Folder:
                    return map.FindItems<IInternalFolder>(
                        itemKey.Path, itemKey.FileSpacePath);

                default:
                    throw new ArgumentException("Invalid item type.");
            }
        }

        public static IEnumerable<IInternalItem> FindItems(this ItemMap map,
            EffectiveServerPathItemKey itemKey)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(itemKey, "itemKey");

            switch (itemKey.Type)
            {
                case FileSystemEntryType.File:
                    return map.FindItemsByEffectiveServerPath<IInternalFile>(
                        itemKey.Path);

                case FileSystemEntryType.Folder:
                    return map.FindItemsByEffectiveServerPath<IInternalFolder>(
                        itemKey.Path);

                default:
                    throw new ArgumentException("Invalid item type.");
            }
        }

        public static IEnumerable<IInternalItem> FindItems(this ItemMap map,
            LocalItemKey itemKey)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(itemKey, "itemKey");

            switch (itemKey.Type)
            {
                case FileSystemEntryType.File:
                    return map.FindItems<IInternalFile>(itemKey.Path);

                case FileSystemEntryType.Folder:
                    return map.FindItems<IInternalFolder>(itemKey.Path);

                default:
                    throw new ArgumentException("Invalid item type.");
            }
        }

        public static IEnumerable<T> FindItems<T>(this ItemMap map, LocalPath path)
            where T : class, IInternalItem
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(path, "path");

            // OfType both casts and drops other kinds, so FindItems<IInternalFolder> on a path
            // that holds only a file yields an empty sequence.
            return map.FindItems(path).OfType<T>();
        }

        public static IEnumerable<T> FindItems<T>(this ItemMap map, ServerPath path,
                                                          ServerPath fileSpacePath)
            where T : class, IInternalItem
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(path, "path");
            Guard.NotNull(fileSpacePath, "fileSpacePath");

            // The same server path can occur in more than one file space, so results are kept only
            // when their ServerFileSpacePath equals the requested one.
            return map.FindItems(path).OfType<T>()
                                      .Where(
                                          item =>
                                          item.ServerFileSpacePath ==
                                          fileSpacePath);
        }

        public static IEnumerable<T> FindItemsByEffectiveServerPath<T>(this ItemMap map,
                                                                       ServerPath effectiveServerPath)
            where T : class, IInternalItem
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(effectiveServerPath, "effectiveServerPath");

            return map.GetItemsByEffectivePath(effectiveServerPath).OfType<T>();
        }

        /// <summary>
        /// Starting set priority: a BaseFolderPath wins. Otherwise, if any of traversal direction,
        /// depth or file space is given, traversal starts from a file space root. Only when all
        /// four are null is map.GetItems() used. The query's Filter is applied last in every case
        /// except the empty file space exit.
        /// </summary>
        public static IEnumerable<IInternalItem> FindItems<T>(this ItemMap map, IItemQueryWithOptions<T> query)
            where T : class, IItem
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(query, "query");

            IEnumerable<IInternalItem> items;
            if (query.BaseFolderPath != null)
            {
                // Every folder found at the base path contributes itself plus its descendants, so
                // several folders at one path give their combined trees, and no folder gives an
                // empty set. Direction defaults to Descending when the query leaves it null, and
                // Depth is passed through unchanged.
                items = map.FindItems(query.BaseFolderPath).OfType<IInternalFolder>()
                .SelectMany(
                    i =>
                    i.GetItemWithDescendants(
                        query.TraversalDirection
                        .GetValueOrDefault(TraversalDirection.Descending),
                        query.Depth));
            }
            else if (query.TraversalDirection != null || query.Depth != null
                || query.FileSpacePath != null)
            {
                // Without a file space the traversal starts at the current user's file space
                // folder. With one, FindFileSpace resolves it to either that folder or a mapped
                // linked folder.
                var path = query.FileSpacePath != null ? 
                    FindFileSpace(map, query.FileSpacePath) : map.CurrentUserFileSpaceFolder;
                
                // An unknown file space path yields an empty result instead of falling back to the
                // whole map.
                if (path == null)
                {
                    return Enumerable.Empty<IInternalItem>();
                }

                items = path.GetItemWithDescendants(
                    query.TraversalDirection.GetValueOrDefault(
                        TraversalDirection.Descending),
                    query.Depth);
            }
            else
            {
                items = map.GetItems();
            }

            return items.Filter(query);
        }

        public static IEnumerable<FileSpace> FindFileSpaces<T>(this ItemMap map, IItemQuery<T> query)
            where T : class, IFileSpace
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(query, "query");

            // The current user's folder comes first, followed by all linked folders, mapped or
            // not, and query.Matches decides which of them remain.
            return map.GetLinkedFolders().Prepend<FileSpace>(map.CurrentUserFileSpaceFolder)
                      .Where(query.Matches);
        }

        /// <summary>
        /// Returns the item with this ID only if the query matches it. Both a missing item and a
        /// non-matching one give null, so callers cannot tell the two apart.
        /// </summary>
        public static IInternalItem GetItemIfMatches<T>(this ItemMap map,
                                                         Guid itemID,
                                                         IItemQuery<T> query)
            where T : class, IItem
        {
            Guard.NotNull(query, "query");

            IInternalItem item = map.FindItem(itemID);
            if (item == null || !query.Matches(item))
            {
                return null;
            }

            return item;
        }

        public static LinkedFolder FindLinkedFolder(this ItemMap map,
                                                    ServerPath path)
        {
            Guard.NotNull(map, "map");

            // Several linked folders may share a server path, and only the first one whose server
            // version is mapped is returned.
            return map.FindLinkedFolders(path)
                      .FirstOrDefault(
                          linkedFolder => linkedFolder.ServerVersion.IsMapped);
        }

        public static IEnumerable<LinkedFolder> FindLinkedFoldersByLinkPath(
            this ItemMap map, ServerPath linkPath)
        {
            Guard.NotNull(map, "map");

            // Matches on LinkPath instead of the folder's own server path, and keeps unmapped
            // linked folders too.
            return map.GetLinkedFolders().Where(
                linkedFolder => linkedFolder.LinkPath == linkPath);
        }

        public static FileSpace FindFileSpace(this ItemMap map, ServerPath path)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(path, "path");

            // The current user's folder is tried first by comparing its ServerPath, and every
            // other path goes to FindLinkedFolder, which can return null.
            return path == map.CurrentUserFileSpaceFolder.ServerPath ?
              map.CurrentUserFileSpaceFolder :
              map.FindLinkedFolder(path);
        }

        public static IEnumerable<FileSpace> GetFileSpaces(this ItemMap map)
        {
            Guard.NotNull(map, "map");

            // Unlike FindFileSpaces, unmapped linked folders are dropped here, and the current
            // user's folder is still placed first.
            return map.GetLinkedFolders()
                      .Where(linkedFolder => linkedFolder.ServerVersion.IsMapped)
                      .Prepend<FileSpace>(map.CurrentUserFileSpaceFolder);
        }

        /// <summary>
        /// Walks from the key's path up through its parents until GetFileSpaceByLocalPath returns a
        /// file space. For a file key the file's own path is never looked up: for root/docs/f.txt
        /// it tries root/docs and then root. For a folder key root/docs it tries root/docs first.
        /// </summary>
        public static FileSpace FindFileSpaceByItem(this ItemMap map, LocalItemKey itemKey)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(itemKey, "itemKey");

            LocalPath current = itemKey.Path;
            FileSpace fileSpaceFolder = null;
            // The loop stops on the first file space found or once the parent chain runs out, in
            // which case null is returned.
            while (current != null && fileSpaceFolder == null)
            {
                // Skip the first folder if this is a not a folder
                if (current != itemKey.Path || itemKey.Type == FileSystemEntryType.Folder)
                {
                    fileSpaceFolder = map.GetFileSpaceByLocalPath(current);
                }
                
                // Moving to Parent must happen on every pass, including the skipped first one, or
                // a file key would loop forever on its own path.
                current = current.Parent;
            }

            return fileSpaceFolder;
        }
    }
}
