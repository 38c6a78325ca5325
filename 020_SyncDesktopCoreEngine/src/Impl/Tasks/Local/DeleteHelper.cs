/*
 * Deletes a batch of local files and folders and reports one DeleteResult per input item, whether
 * or not it was deleted. A file is removed only if its size and modification date still match the
 * recorded local version, and a folder only once it is empty. When any item fails, all of its
 * ancestor folders are recorded, and later items at those paths are skipped. This skipping only
 * works if children appear in the array before their parents.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Dto;

#endregion

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    internal sealed partial class DeleteHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IFileSystem fileSystem;
        private readonly IFileSystemEntryFilter fileSystemEntryFilter;

        public DeleteHelper(IFileSystem fileSystem, IFileSystemEntryFilter fileSystemEntryFilter)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");

            this.fileSystem = fileSystem;
            this.fileSystemEntryFilter = fileSystemEntryFilter;
        }

        public DeleteResult[] DeleteItems(ItemDto[] itemsToDelete)
        {
            Guard.NotNull(itemsToDelete, "itemsToDelete");

            // Ancestor paths of items that failed to delete; any later item whose path is in this
            // set is skipped and reported as not deleted.
            var notDeletedFolders = new HashSet<LocalPath>();

            var deleteResults = new List<DeleteResult>(itemsToDelete.Length);

            foreach (ItemDto item in itemsToDelete)
            {
                LocalPath localPath = item.PathMapping.LocalPath;

                bool deleted = false;
                try
                {
                    // Example: if '/a/b/c.txt' fails, '/a/b' and '/a' are added here, so when
                    // folder '/a/b' comes later in the array it is left alone.
                    if (notDeletedFolders.Contains(localPath))
                    {
                        Logger.Debug(
                            "Folder '{0}' will not be deleted now, because there was a problem with deleting its contents.",
                            localPath);
                    }
                    else
                    {
                        Switch.OnType(item)
                              .Case<FileDto>(DeleteFile)
                              .Case<FolderDto>(DeleteFolder)
                              .OtherwiseThrow("Invalid item type.");
                        // Reached only when the delete call returned without throwing. That
                        // includes the cases where the file or folder was already gone.
                        deleted = true;
                    }
                }
                catch (Exception e)
                {
                    // Probably there was a problem with deleting a child.
                    Logger.WarnException(e, "Failed to delete item '{0}'.", localPath);

                    // Remember this ancestor paths, so we don't need to delete them now, despite this might be possible.
                    notDeletedFolders.UnionWith(GetAncestorPaths(localPath));
                }

                // Add an entry to a list for each item, no matter if we deleted the local item or not.
                deleteResults.Add(new DeleteResult(item, deleted));
            }

            return deleteResults.ToArray();
        }

        /// <summary>
        /// Lazily walks upward through Parent until it is null. For '/a/b/c' it yields '/a/b', then
        /// '/a', and so on up to the root.
        /// </summary>
        private static IEnumerable<LocalPath> GetAncestorPaths(LocalPath path)
        {
            LocalPath parent = path.Parent;
            while (parent != null)
            {
                yield return parent;

                parent = parent.Parent;
            }
        }

        private void DeleteFolder(FolderDto folder)
        {
            LocalPath folderPath = folder.PathMapping.LocalPath;
            // A folder that no longer exists counts as deleted, because DeleteItems marks it
            // deleted when nothing throws.
            if (!fileSystem.FolderExists(folderPath))
            {
                return;
            }

            // Ignored entries are cleared first so that the non-empty check below only fails on
            // content that matters. Any other remaining child makes DeleteFolder throw, so the
            // folder and its ancestors are kept.
            DeleteIgnoredEntries(folderPath);
            fileSystem.DeleteFolder(folderPath, DeleteFolderOption.ThrowIfNonEmpty);
        }

        private void DeleteFile(FileDto file)
        {
            LocalPath localPath = file.PathMapping.LocalPath;
            try
            {
                FileInfo localFileInfo = fileSystem.GetFileInfo(localPath);
                // A null info means the file is already gone, which is reported as deleted.
                if (localFileInfo == null)
                {
                    return;
                }

                // A mismatch means the file changed locally since it was last recorded. The
                // exception is caught in DeleteItems, which then protects the file's ancestor
                // folders from deletion.
                if (localFileInfo.Size != file.LocalVersion.Metadata.Size ||
                    localFileInfo.LastModifiedDate != file.LocalVersion.Metadata.LastModifiedDate)
                {
                    throw new SyncEngineException(string.Format("File '{0}' has different size or modification date. It will not be deleted.",
                            localPath));
                }

                // The false flag is passed through to the file system's delete call unchanged.
                fileSystem.DeleteFile(localPath, false);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // Directory has been deleted in the meantime, no problem, pretend it is gone.
            }
            catch (System.IO.FileNotFoundException)
            {
                // File has been deleted in the meantime, no problem, pretend it is gone.
            }
        }
    }
}
