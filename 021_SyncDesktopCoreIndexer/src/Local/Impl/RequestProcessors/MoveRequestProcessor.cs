/*
 * Applies a local move to the item index and, if that fails, falls back to rescanning both ends of
 * the move. IndexLocalItemsTask picks this processor when CanProcess sees a
 * LocalMoveIndexingRequest. ProcessRequest then tells the item manager about the move at the
 * current local revision, and the finally block reports the outcome back to the request.
 */
#region

using System;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Indexing;

#endregion

namespace Sync.Desktop.Core.Indexer.Local.Impl.RequestProcessors
{
    public class MoveRequestProcessor : IRequestProcessor
    {
        private readonly IFileSystem fileSystem;

        private readonly IItemManager itemManager;

        private readonly ILocalIndexingRequestQueue queue;

        private static readonly Logger Logger = LogManager.GetLogger(typeof(LocalIndexer).FullName);

        public MoveRequestProcessor(IItemManager itemManager, ILocalIndexingRequestQueue queue, IFileSystem fileSystem)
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
            return request is LocalMoveIndexingRequest;
        }

        /// <summary>
        /// Precondition: CanProcess returned true, because the cast below throws for any other
        /// request type. Every exception is caught here, including a RevisionException, so the
        /// retry loop in IndexLocalItemsTask never sees one from this processor; a failed move
        /// becomes two rescans instead.
        /// </summary>
        public void ProcessRequest(LocalIndexingRequest request, CancellationToken cancellationToken)
        {
            bool success = false;
            var moveRequest = (LocalMoveIndexingRequest)request;

            Logger.Debug("Processing move from '{0}' to '{1}'.", moveRequest.OldItemPath, moveRequest.ItemKey);
            try
            {
                this.itemManager.NotifyAboutLocalMove(moveRequest.OldItemPath, moveRequest.ItemKey.Path,
                    this.itemManager.GetLocalRevision(), RevisionUpdateOption.IncreaseLocalRevisions);
                // Set only after NotifyAboutLocalMove returns, so any thrown exception leaves it
                // false for the finally block.
                success = true;
            }
            catch (Exception ex)
            {
                // Failed processing. This usually happens when the old path was not indexed before the move.
                if (ex is ItemNotFoundException)
                {
                    // A missing item is logged at Debug and any other exception at Error. Both
                    // paths then queue the same two rescans. The new key is queued at the
                    // constructor's default depth. The old path is queued with the same entry
                    // type, at AllDescendants for a folder and Current otherwise. For example, a
                    // failed move of folder a to b queues b, then a with AllDescendants.
                    Logger.Debug(
                        "Cannot process move of '{0}' from '{1}'. Item not found. Scheduling rescan of old and new location.",
                        request.ItemKey, moveRequest.OldItemPath);
                }
                else
                {
                    Logger.Error(ex, "Failed to process move of '{0}' from '{1}'. Scheduling rescan of old and new location..", request.ItemKey, moveRequest.OldItemPath);
                }

                // Rescan the new location.
                this.queue.Enqueue(new LocalIndexingRequest(request.ItemKey));

                // Rescan the old location, with all descendants for folders.
                this.queue.Enqueue(new LocalIndexingRequest(new LocalItemKey(moveRequest.OldItemPath, request.ItemKey.Type), request.ItemKey.Type == FileSystemEntryType.Folder ? IndexingDepth.AllDescendants : IndexingDepth.Current));
            }
            finally
            {
                // Runs on success and failure alike, so OnIndexingComplete is called once per
                // ProcessRequest call with its outcome.
                request.OnIndexingComplete(success);
            }
        }
    }
}
