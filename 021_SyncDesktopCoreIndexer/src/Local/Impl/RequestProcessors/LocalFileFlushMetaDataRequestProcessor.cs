/*
 * Handles LocalFileFlushMetaDataRequest by refreshing one file's local record in the item manager.
 * The file's path must lie under an enabled prepared mapping. The file is then recorded with
 * default metadata if the file system returns info for it, or marked nonexistent otherwise, at the
 * current local revision. Other failures are logged and the file is re-queued for delayed
 * self-only indexing.
 */
using System;
using System.Linq;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Indexing;

namespace Sync.Desktop.Core.Indexer.Local.Impl.RequestProcessors
{
    public class LocalFileFlushMetaDataRequestProcessor : IRequestProcessor
    {
        private static readonly Logger Logger = LogManager.GetLogger(typeof(LocalIndexer).FullName);
        private readonly IFileSystem fileSystem;
        private readonly IItemManager itemManager;
        private readonly ILocalIndexingRequestQueue queue;

        public LocalFileFlushMetaDataRequestProcessor(IItemManager itemManager, ILocalIndexingRequestQueue queue,
            IFileSystem fileSystem)
        {
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(queue, "queue");
            Guard.NotNull(fileSystem, "fileSystem");

            this.itemManager = itemManager;
            this.queue = queue;
            this.fileSystem = fileSystem;
        }

        public bool CanProcess(LocalIndexingRequest request)
        {
            return request is LocalFileFlushMetaDataRequest;
        }

        public void ProcessRequest(LocalIndexingRequest request, CancellationToken cancellationToken)
        {
            var success = false;
            // Cleared only for RevisionException, which is rethrown without reporting completion;
            // every other exit, including the out-of-scope return, reports success or failure.
            var shouldCallComplete = true;
            try
            {
                var fileUpdateRequest = (LocalFileFlushMetaDataRequest) request;
                // The first prepared mapping whose LocalPath contains or equals the file path is
                // used; no such mapping, or one not in StatusEnabled, ends with
                // OnIndexingComplete(false).
                var mappingDto = itemManager.GetPreparedMappings()
                    .FirstOrDefault(m => fileUpdateRequest.ItemKey.Path.IsDescendantOrEqual(m.LocalPath));
                if (mappingDto == null || mappingDto.MappingState != MappingState.StatusEnabled)
                {
                    Logger.Debug("Indexed path is out of scope '{0}'.", fileUpdateRequest.ItemKey.Path);
                    return;
                }
                IndexFile(fileUpdateRequest.ItemKey.Path, mappingDto);
                success = true;
            }
            catch (RevisionException)
            {
                shouldCallComplete = false;
                throw;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to update file metadata '{0}'.", request.ItemKey);
                // Retries the same file about thirty seconds later through the queue's delayed
                // list, depth SelfOnly.
                queue.EnqueueForDelayedIndexing(request.ItemKey, IndexingDepth.SelfOnly);
            }
            finally
            {
                if (shouldCallComplete)
                    request.OnIndexingComplete(success);
            }
        }

        private  void IndexFile(LocalPath localPath, MappingDto mapping)
        {
            var localRevision = itemManager.GetLocalRevision();
            // A null result is taken to mean the file no longer exists.
            var fileInfo = fileSystem.GetFileInfo((string) localPath);
            var file = new LocalItemKey(localPath, FileSystemEntryType.File);
            if (fileInfo != null)
            {
                // The stored metadata is FileMetadata.Default; nothing from fileInfo is written.
                itemManager.SetLocalVersionMetadata(localPath, FileMetadata.Default, localRevision,
                    RevisionUpdateOption.None);
                return;
            }

            itemManager.MarkLocalVersionAsNonexistent(file, localRevision,
                RevisionUpdateOption.None);
        }
    }
}
