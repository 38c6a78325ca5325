/*
 * Handles file metadata update requests that carry suggested metadata, including a hash. The path
 * must still lie inside a prepared mapping in the Normal state; if so, the file is read again from
 * disk and its metadata is stored at the current local revision. The suggested hash is kept only
 * when the file still matches the suggested dates and size. Any failure other than a revision
 * exception requeues the file for delayed item-only indexing. The request's completion callback
 * runs unless a revision exception escaped.
 */
namespace Sync.Desktop.Core.Indexer.Local.Impl.RequestProcessors
{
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

    public class FileHashUpdateRequestProcessor : IRequestProcessor
    {
        /// <summary>
        /// The static NLog logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(typeof(LocalIndexer).FullName);

        /// <summary>
        /// Underlying file system.
        /// </summary>
        private readonly IFileSystem fileSystem;

        /// <summary>
        /// Contains info about the item and mapping information in the DB.
        /// </summary>
        private readonly IItemManager itemManager;

        /// <summary>
        /// Receives failed requests for a later retry at item-only depth.
        /// </summary>
        private readonly ILocalIndexingRequestQueue queue;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileHashUpdateRequestProcessor" /> class.
        /// </summary>
        /// <param name="fileSystem">
        /// Interface to the underlying file system.
        /// </param>
        /// <param name="itemManager">
        /// Ineterface for managing FileSpace items.
        /// </param>
        /// <param name="queue">
        /// The request queue for the directory indexer.
        /// </param>
        public FileHashUpdateRequestProcessor(IFileSystem fileSystem, IItemManager itemManager, ILocalIndexingRequestQueue queue)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(queue, "queue");

            this.fileSystem = fileSystem;
            this.itemManager = itemManager;
            this.queue = queue;
        }

        public bool CanProcess(LocalIndexingRequest request)
        {
            return request is LocalFileMetadataUpdateRequest;
        }

        public void ProcessRequest(LocalIndexingRequest request, CancellationToken cancellationToken)
        {
            bool processedWithoutError = false;
            bool skipCompleteNotification = false;
            try
            {
                // A request of another type throws InvalidCastException here; the general catch
                // below logs it and requeues it.
                var fileUpdateRequest = (LocalFileMetadataUpdateRequest)request;

                // Make sure that path is still in scope.
                var preparedMappings = this.itemManager.GetPreparedMappings();
                // Takes the first mapping whose local path equals or contains the item path. Its
                // state is checked only after this match, so a containing mapping in any other
                // state ends processing.
                MappingDto containingMapping = preparedMappings.FirstOrDefault(
                    m => fileUpdateRequest.ItemKey.Path.IsDescendantOrEqual(m.LocalPath));

                if (containingMapping == null || containingMapping.MappingState != MappingState.Normal)
                {
                    Logger.Debug("Indexed path is out of scope '{0}'.", fileUpdateRequest.ItemKey.Path);
                    // processedWithoutError is still false here, so the finally block reports the
                    // request as not processed without error.
                    return;
                }

                this.IndexFile(fileUpdateRequest.ItemKey.Path, fileUpdateRequest.Metadata, containingMapping);
                processedWithoutError = true;
            }
            catch (RevisionException)
            {
                // Suppresses the completion callback, so the request is neither reported as done
                // nor requeued while the revision exception propagates.
                skipCompleteNotification = true;
                throw; // Let the revision exceptions propagate upwards.
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Failed to update file metadata '{0}'.", request.ItemKey);
                // Only this file is retried, since the depth is ItemOnly.
                this.queue.EnqueueForDelayedIndexing(request.ItemKey, IndexingDepth.ItemOnly);
            }
            finally
            {
                if (!skipCompleteNotification)
                {
                    request.OnIndexingComplete(processedWithoutError);
                }
            }
        }

        private void IndexFile(LocalPath localPath, FileMetadata suggestedMetadata, MappingDto mapping)
        {
            // The revision is read before the disk access, so the stored metadata is stamped with
            // the revision taken before the file was inspected.
            var localRevision = this.itemManager.GetLocalRevision();
            var fileInfo = this.fileSystem.GetFileInfo(localPath);
            var itemKey = new LocalItemKey(localPath, FileSystemEntryType.File);

            if (fileInfo != null)
            {
                FileHash fileHash = null;
                // A hash is only valid for unchanged content. For example, if both dates match but
                // the suggested size is 1024 while the file is now 2048 bytes, the hash stays null
                // and the new size is stored.
                if (fileInfo.CreationDate == suggestedMetadata.CreationDate &&
                    fileInfo.LastModifiedDate == suggestedMetadata.LastModifiedDate &&
                    fileInfo.Size == suggestedMetadata.Size)
                {
                    fileHash = suggestedMetadata.Hash;
                }

                this.itemManager.SetLocalVersionMetadata(
                    localPath,
                    new FileMetadata(fileInfo.CreationDate, fileInfo.LastModifiedDate, fileInfo.Size, fileHash, 0, fileInfo.AlternateName),
                    localRevision,
                    RevisionUpdateOption.Default);
            }
            else
            {
                // The file is no longer on disk, so its local version is recorded as nonexistent
                // at this revision.
                this.itemManager.MarkLocalVersionAsNonexistent(itemKey, localRevision, RevisionUpdateOption.Default);
            }
        }
    }
}
