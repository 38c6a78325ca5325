/*
 * Extension helpers for items: in-process checks that combine an item's own flags with its
 * ancestors or descendants, builders of server and local lookup keys from either a live item or
 * its DTO, and a file-or-folder classifier that the key builders rely on. An internal iterator
 * yields an item followed by its descendants.
 */
#region Usings

using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.TypeSwitch;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Impl.Entities;

#endregion

namespace Sync.Desktop.Core.Items.Extensions
{
    public static class ItemExtensions
    {
        #region IItem Methods

        public static bool IsItemOrAnyDescendantInProcess(this IItem item)
        {
            Guard.NotNull(item, "item");
            // True when the item itself is in process or, for a folder, when any descendant is.
            return item.IsInProcess || item.IsAnyDescendantInProcess();
        }

        public static bool IsAnyDescendantInProcess(this IItem item)
        {
            Guard.NotNull(item, "item");
            var folder = item as IFolder;
            // Files have no descendants, so only a folder can report true here.
            return folder != null && folder.IsAnyDescendantInProcess;
        }

        public static bool IsAnyAncestorOrDescendantInProcess(this IItem item)
        {
            Guard.NotNull(item, "item");
            return item.IsAnyAncestorInProcess || item.IsAnyDescendantInProcess();
        }

        public static ServerItemKey GetServerKey(this IItem item)
        {
            Guard.NotNull(item, "item");

            // Server key from the live item's own paths; the DTO overload below takes the server
            // path from its path mapping instead.
            return new ServerItemKey(item.ServerPath, item.ServerFileSpacePath, item.GetFileSystemEntryType());
        }

        public static ServerItemKey GetServerKey(this ItemDto item)
        {
            Guard.NotNull(item, "item");

            return new ServerItemKey(item.PathMapping.ServerPath, item.ServerFileSpacePath,
                item.GetFileSystemEntryType());
        }

        public static LocalItemKey GetLocalKey(this IItem item)
        {
            Guard.NotNull(item, "item");

            // Local key pairs the local path with the file or folder kind, so a file and a folder
            // at the same path give different keys.
            return new LocalItemKey(item.LocalPath, item.GetFileSystemEntryType());
        }

        public static LocalItemKey GetLocalKey(this ItemDto item)
        {
            Guard.NotNull(item, "item");

            return new LocalItemKey(item.PathMapping.LocalPath, item.GetFileSystemEntryType());
        }

        public static FileSystemEntryType GetFileSystemEntryType(this IItem item)
        {
            Guard.NotNull(item, "item");

            // Classifies by runtime type: IFile gives File, IFolder gives Folder, and any other
            // item type throws with "Invalid item type.".
            return Switch<FileSystemEntryType>.OnType(item)
                .Case((IFile file) => FileSystemEntryType.File)
                .Case((IFolder folder) => FileSystemEntryType.Folder)
                .OtherwiseThrow("Invalid item type.")
                .Result;
        }

        #endregion

        #region IInternalItem Methods

        /// <summary>
        /// This is an iterator, so nothing runs, not even the null guard, until the result is
        /// enumerated.
        /// </summary>
        internal static IEnumerable<IInternalItem> GetItemWithDescendants(this IInternalItem item,
            TraversalDirection traversalDirection = TraversalDirection.Down)
        {
            Guard.NotNull(item, "item");
            // The item itself always comes first, even for a file, which yields just that one
            // element.
            yield return item;

            var folder = item as IInternalFolder;
            if (folder == null)
            {
                yield break;
            }

            // Descendant order follows the traversal direction, Down by default, which
            // GetDescendants applies.
            foreach (var childItem in folder.GetDescendants(traversalDirection))
            {
                yield return childItem;
            }
        }

        #endregion
    }
}
