/*
 * Deletes a batch of items on the server and reports a success or failure for every item. DoWork
 * sorts the items and hands them to an ItemSubTreeAggregator, which gives out subtree roots one at
 * a time and collects items it ignores. Each root gets one server call: files go through the
 * storage service, and other items go through a trash server task that is polled with a growing
 * delay. The per-root outcomes are then spread back over every item grouped under that root in
 * ProcessedItems. Successful file deletions also mark the server version as nonexistent in the
 * item manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.ServerTasks;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Engine.Impl.TaskAggregation;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Server
{
    public class DeleteServerItemsTask : DeleteItemsTask
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Caps the polling delay in DeleteItem: delays run 1, 2, 4 … 512 seconds, and after that
        /// the next doubling (1024 s) is clamped to 900 s.
        /// </summary>
        private static readonly TimeSpan MaxPollingPeriod = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Orders items by segment count and then by path, so a parent such as "/a" (1 segment)
        /// sorts before "/a/b" (2 segments); the same instance is shared by DoWork's sorted set and
        /// the aggregator.
        /// </summary>
        private static readonly ItemBySegmentsCountThenPathComparer ItemBySegmentsCountComparer = new ItemBySegmentsCountThenPathComparer();

        private readonly IStorageServiceClient storageServiceClient;
        private readonly IMetadataServiceClient metadataServiceClient;
        private readonly ITimeService timeService;
        private readonly IAwaiter awaiter;
        /// <summary>
        /// Guards executionStarted together with the Status check, so IsPendingForExecution sees
        /// both at one moment.
        /// </summary>
        private readonly object syncRoot = new object();
        private bool executionStarted;

        public DeleteServerItemsTask(IEnumerable<ItemDto> itemsToDelete,
                                     IItemManager itemManager,
                                     IStorageServiceClient storageServiceClient,
                                     IMetadataServiceClient metadataServiceClient,
                                     ITimeService timeService,
                                     IAwaiter awaiter)
            : base(ClassLogger, itemsToDelete, itemManager)
        {
            Guard.NotNull(storageServiceClient, "storageServiceClient");
            Guard.NotNull(metadataServiceClient, "metadataServiceClient");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(awaiter, "awaiter");

            this.storageServiceClient = storageServiceClient;
            this.metadataServiceClient = metadataServiceClient;
            this.timeService = timeService;
            this.awaiter = awaiter;
        }

        public override ItemState ItemState
        {
            get { return ItemState.AcknowledgingRemoteDeletion; }
        }

        protected override ItemVersionType ItemVersionType
        {
            get { return ItemVersionType.Server; }
        }

        /// <summary>
        /// True only while Status is Pending or Ready and DoWork has not yet begun; once DoWork
        /// sets executionStarted it reads false, even if Status still shows Pending or Ready.
        /// </summary>
        protected bool IsPendingForExecution
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.Status.IsOneOf(TaskStatus.Pending, TaskStatus.Ready) && !this.executionStarted;
                }
            }
        }

        protected override void DoWork()
        {
            lock (this.syncRoot)
            {
                // Set before any server call, so IsPendingForExecution turns false as soon as work
                // begins.
                this.executionStarted = true;
            }

            // A SortedSet built with this comparer also drops items that compare equal (same
            // segment count and path), so duplicates in ItemsToDelete collapse into one entry.
            var itemsToExecuteDeletionSorted = new SortedSet<ItemDto>(ItemsToDelete, ItemBySegmentsCountComparer);
            // Stored before the failure check below, so the per-item results stay available when
            // DoWork throws.
            DeleteResults = ExecuteDeletion(itemsToExecuteDeletionSorted).ToArray();

            // A single failed or ignored item is enough to fail the whole task.
            if (DeleteResults.Any(dr => !dr.Successfull))
            {
                throw new SyncException("Deletion from server failed");
            }
        }

        /// <summary>
        /// Reports every item grouped under a failed root as failed; the root's server path must be
        /// a key in the dictionary, or the lookup throws.
        /// </summary>
        private static IEnumerable<DeleteResult> GetDeleteResultsForFailedDeletions(IEnumerable<DeletionServerResult> deletionServerResults, IDictionary<ServerPath, SortedSet<ItemDto>> rootItemDictionary)
        {
            return from dr in deletionServerResults.Where(dr => !dr.IsSuccessfull)
                   from i in rootItemDictionary[dr.ItemToDelete.PathMapping.ServerPath]
                   select new DeleteResult(i, false);
        }

        /// <summary>
        /// For folders the server outcome alone decides success, with no item-manager update as
        /// files get; dr.IsSuccessfull is always true here because of the filter.
        /// </summary>
        private static IEnumerable<DeleteResult> GetDeleteResultsForFolderSuccessfullDeletions(IEnumerable<DeletionServerResult> deletionServerResults, IDictionary<ServerPath, SortedSet<ItemDto>> rootItemDictionary)
        {
            return from dr in deletionServerResults.Where(dr => dr.ItemToDelete is FolderDto && dr.IsSuccessfull)
                   from i in rootItemDictionary[dr.ItemToDelete.PathMapping.ServerPath]
                   select new DeleteResult(i, dr.IsSuccessfull);
        }

        /// <summary>
        /// A file deleted on the server still counts as failed when marking it nonexistent locally
        /// fails. The iterator is lazy and runs when ExecuteDeletion's AddRange enumerates it.
        /// </summary>
        private IEnumerable<DeleteResult> GetDeleteResultsForFileSuccessfullDeletions(IEnumerable<DeletionServerResult> deletionServerResults, IDictionary<ServerPath, SortedSet<ItemDto>> rootItemDictionary)
        {
            foreach (var markedForDelete in MarkTrashedItemsForDeletion(deletionServerResults.Where(dr => dr.IsSuccessfull && dr.ItemToDelete is FileDto)))
            {
                foreach (var itemToDelete in rootItemDictionary[markedForDelete.ItemToDelete.PathMapping.ServerPath])
                {
                    yield return new DeleteResult(itemToDelete, markedForDelete.IsSuccessfull);
                }
            }
        }

        /// <summary>
        /// Records each deleted file's server version as nonexistent at the revision the server
        /// returned, with no history entry. Revision.Value is present because a successful
        /// DeletionServerResult requires a revision. Exceptions are caught per item, so one failure
        /// does not stop the rest.
        /// </summary>
        private IEnumerable<MarkForDeletionResult> MarkTrashedItemsForDeletion(IEnumerable<DeletionServerResult> deletionServerResults)
        {
            var results = new List<MarkForDeletionResult>();

            foreach (var deletionResult in deletionServerResults)
            {
                try
                {
                    this.ItemManager.MarkServerVersionAsNonexistent(new ServerItemKey(deletionResult.ItemToDelete.PathMapping.ServerPath, deletionResult.ItemToDelete.ServerFileSpacePath, deletionResult.ItemToDelete.GetFileSystemEntryType()),
                        deletionResult.Revision.Value, RevisionUpdateOption.SkipHistoryEntryCreation);
                    results.Add(new MarkForDeletionResult(true, deletionResult.ItemToDelete));
                }
                catch (RevisionException)
                {
                    // RevisionException is logged at debug level, at most once every five seconds.
                    this.Logger.LogOnceEvery(TimeSpan.FromSeconds(5), LogLevel.Debug, "Caught RevisionException while updating item '{0}'.", deletionResult.ItemToDelete.PathMapping.ServerPath);
                    results.Add(new MarkForDeletionResult(false, deletionResult.ItemToDelete));
                }
                catch (Exception ex)
                {
                    this.Logger.ErrorException(ex, "Exception handled while trying to mark item '{0}' as deleted", deletionResult.ItemToDelete.PathMapping.ServerPath);
                    results.Add(new MarkForDeletionResult(false, deletionResult.ItemToDelete));
                }
            }

            return results;
        }

        /// <summary>
        /// Result order: ignored items first, then failed roots' items, then successful files, then
        /// successful folders.
        /// </summary>
        private IEnumerable<DeleteResult> ExecuteDeletion(SortedSet<ItemDto> itemsToExecuteDeletionSorted)
        {
            var results = new List<DeleteResult>();
            var deletionServerResults = new List<DeletionServerResult>();

            var aggregatorState = new ItemSubTreeAggregator(itemsToExecuteDeletionSorted, this.ItemManager, ItemBySegmentsCountComparer);

            // Items the aggregator ignores from the start are reported as failed without any
            // server call.
            results.AddRange(aggregatorState.IgnoredItems.Select(i => new DeleteResult(i, false)));

            while (!aggregatorState.IsEmpty)
            {
                // One server call covers the whole subtree grouped under the popped root.
                deletionServerResults.Add(DeleteItem(aggregatorState.PopCheckedRoot()));

                // Each deletion can make more items ignorable, so the check is repeated after
                // every pop.
                results.AddRange(aggregatorState.CheckAndGetIgnoredItems().Select(i => new DeleteResult(i, false)));
            }

            results.AddRange(GetDeleteResultsForFailedDeletions(deletionServerResults, aggregatorState.ProcessedItems));
            results.AddRange(GetDeleteResultsForFileSuccessfullDeletions(deletionServerResults, aggregatorState.ProcessedItems));
            results.AddRange(GetDeleteResultsForFolderSuccessfullDeletions(deletionServerResults, aggregatorState.ProcessedItems));

            return results;
        }

        /// <summary>
        /// Returns a result and never throws, except on cancellation. Files are deleted directly
        /// with their last synced hash. Other items go through a trash task created with the
        /// revision from the deletion info, then polled until it leaves Pending or Running. The
        /// async calls block through .Result.
        /// </summary>
        private DeletionServerResult DeleteItem(ItemDeletionInfo itemToDeleteInfo)
        {
            ItemDto itemToDelete = itemToDeleteInfo.ItemToDelete;

            try
            {
                if (itemToDelete is FileDto)
                {
                    FileDto fileToDelete = (FileDto)itemToDelete;
                    var deleteFileReponse = this.storageServiceClient.DeleteFile(fileToDelete.PathMapping.ServerPath, fileToDelete.LastSyncedVersionHash.ToString());
                    return new DeletionServerResult(true, itemToDelete, deleteFileReponse.Revision);
                }

                var response = this.metadataServiceClient.CreateServerTaskAsync(new TrashFileServerTask(
                    TrashFileServerTaskParameters.WithFileOwnerPath(itemToDelete.PathMapping.ServerPath.ToString(), itemToDeleteInfo.Revision))).Result;

                // A task that has already completed needs no polling.
                var status = response.Value.Status.Value;

                // if the task completed already, we're done
                if (status == ServerTaskStatus.Completed)
                {
                    return new DeletionServerResult(true, itemToDelete, response.Revision);
                }

                TimeSpan nextPollingPeriod = TimeSpan.FromSeconds(1);

                // execute a polling loop accompanied by an exponentially increasing delay between polls
                while (status.IsOneOf(ServerTaskStatus.Pending, ServerTaskStatus.Running))
                {
                    // Cancellation is checked on every poll, so a long poll can still be stopped.
                    CancellationToken.ThrowIfCancellationRequested();

                    var pollResponse = this.metadataServiceClient.GetServerTaskAsync(response.Value.ID.Value).Result;
                    status = pollResponse.Value.Status.Value;

                    if (status == ServerTaskStatus.Completed)
                    {
                        return new DeletionServerResult(true, itemToDelete, pollResponse.Revision);
                    }

                    // The delay applies only while the task is still in progress; any other status
                    // ends the loop without waiting.
                    if (status.IsOneOf(ServerTaskStatus.Pending, ServerTaskStatus.Running))
                    {
                        this.awaiter.Await(nextPollingPeriod, this.timeService, this.CancellationToken);
                    }

                    // Doubles the delay up to MaxPollingPeriod; for example, 512 s becomes
                    // min(900, 1024) = 900 s.
                    nextPollingPeriod = new TimeSpan(Math.Min(MaxPollingPeriod.Ticks, nextPollingPeriod.Ticks * 2));
                }

                // Reached when the server task ends in any status other than Completed.
                return new DeletionServerResult(false, itemToDelete, null);
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that cancellation stops the task instead of becoming a failed result
                // in the general catch below.
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are logged and turned into a failed result, so ExecuteDeletion goes
                // on with the remaining roots.
                this.Logger.ErrorException(ex, "Error occurred when deleting item '{0}'", itemToDelete.PathMapping.ServerPath);
                return new DeletionServerResult(false, itemToDelete, null);
            }
        }

        /// <summary>
        /// Holds the server outcome for one root; its revision is required on success and is used
        /// later to mark files nonexistent.
        /// </summary>
        private class DeletionServerResult
        {
            public DeletionServerResult(bool isSuccessfull, ItemDto itemToDelete, long? revision)
            {
                Guard.NotNull(itemToDelete, "itemToDelete");
                // Success without a revision is rejected, which keeps the Revision.Value read in
                // MarkTrashedItemsForDeletion valid.
                Guard.Assert(!isSuccessfull || revision.HasValue, "!isSuccessfull || revision.HasValue");

                this.IsSuccessfull = isSuccessfull;
                this.ItemToDelete = itemToDelete;
                this.Revision = revision;
            }

            public bool IsSuccessfull { get; private set; }

            public ItemDto ItemToDelete { get; private set; }

            public long? Revision { get; private set; }
        }

        /// <summary>
        /// Holds the outcome of the local nonexistent mark for one successfully deleted file; this
        /// outcome, not the server one, decides the reported result.
        /// </summary>
        private class MarkForDeletionResult
        {
            public MarkForDeletionResult(bool isSuccessfull, ItemDto itemToDelete)
            {
                Guard.NotNull(itemToDelete, "itemToDelete");

                this.IsSuccessfull = isSuccessfull;
                this.ItemToDelete = itemToDelete;
            }
            
            public ItemDto ItemToDelete { get; private set; }

            public bool IsSuccessfull { get; private set; } 
        }
    }
}
