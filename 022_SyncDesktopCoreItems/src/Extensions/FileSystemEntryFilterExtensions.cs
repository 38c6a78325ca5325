/*
 * Decides whether an entry should be skipped by passing its path to the filter's file test or
 * folder test, chosen by entry kind, for either a local item key or an internal item.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Extensions
{
    public static class FileSystemEntryFilterExtensions
    {
        public static bool ShouldIgnore(this IFileSystemEntryFilter fileSystemEntryFilter, LocalItemKey itemKey)
        {
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(itemKey, "itemKey");

            // Any type other than File, Folder included, goes to the folder test.
            if (itemKey.Type == FileSystemEntryType.File)
            {
                return fileSystemEntryFilter.ShouldIgnoreFile(itemKey.Path);
            }
            else // Folder
            {
                return fileSystemEntryFilter.ShouldIgnoreFolder(itemKey.Path);
            }
        }

        internal static bool ShouldIgnore(this IFileSystemEntryFilter fileSystemEntryFilter, IInternalItem item)
        {
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(item, "item");

            // An item without a local path is never reported as ignored, whatever its kind.
            if (item.LocalPath == null)
            {
                return false;
            }

            // Here the kind comes from the item's runtime interface rather than from a type field.
            return Switch<bool>
                .OnType(item)
                .Case<IFile>(f => fileSystemEntryFilter.ShouldIgnoreFile(f.LocalPath))
                .Case<IFolder>(f => fileSystemEntryFilter.ShouldIgnoreFolder(f.LocalPath))
                .Result;
        }
    }
}
