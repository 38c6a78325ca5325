/*
 * Turns file-system watcher notifications into requests on the local indexing queue, and recovers
 * from lost notifications with a full reindex. Each watcher event passes the entry filter and then
 * becomes an immediate request, sometimes followed by a delayed one. Renames become moves, or
 * become a creation or deletion when one side is filtered out, and new folders get a shallow
 * request now and a complete one later. Missed-event signals are batched in 15-second windows: a
 * window with misses sets a flag, and the first empty window after it queues a complete index of
 * every prepared mapping. One lock serializes both paths.
 */
namespace Sync.Desktop.Core.Indexer.Local.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Desktop.Core.Indexer.Local.Impl.Queue;
    using Sync.Desktop.Core.Indexer.Local.Impl.Watchers;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Desktop.Core.Items.Indexing;

    using NLog;

    using LocalPath = Sync.Common.Entities.FileSystem.LocalPath;

    public class WatcherManagerQueueUpdater : IDisposable
    {
        /// <summary>
        /// Half of this value (15 seconds) is the buffer window, so a reindex is queued 15 to 30
        /// seconds after the last missed event.
        /// </summary>
        private static readonly TimeSpan MissedEventsReindexationDelay = TimeSpan.FromSeconds(30);

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IItemManager itemManager;
        private readonly IWatcherManager watcherManager;
        private readonly IDisposable missedEventSubscription;
        private readonly IInternalLocalIndexingQueue queue;
        private readonly IFileSystemEntryFilter fileSystemEntryFilter;

        /// <summary>
        /// Set by a window that contained misses, and cleared when the following empty window
        /// queues the reindex.
        /// </summary>
        private volatile bool haveMissedEvents;

        private readonly object syncRoot = new object();

        public WatcherManagerQueueUpdater(IWatcherManager watcherManager, IItemManager itemManager, IInternalLocalIndexingQueue queue, IFileSystemEntryFilter fileSystemEntryFilter)
        {
            Guard.NotNull(watcherManager, "watcherManager");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(queue, "queue");
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");

            this.itemManager = itemManager;
            this.watcherManager = watcherManager;
            this.queue = queue;
            this.fileSystemEntryFilter = fileSystemEntryFilter;

            watcherManager.WatcherEvent += this.OnWatcherEvent;

            var watcherEventsMissedObservable = Observable.FromEventPattern(
                    ev => { watcherManager.WatcherEventsMissed += ev; },
                    ev => { watcherManager.WatcherEventsMissed -= ev; })
                .Select(e => (EventArgs)e.EventArgs);

            // Buffer emits a list at the end of every window, even an empty one, so OnMissedEvents
            // also sees quiet windows. It runs on a timer thread, hence the lock there.
            this.missedEventSubscription =
                watcherEventsMissedObservable
                    .Buffer(TimeSpan.FromTicks(MissedEventsReindexationDelay.Ticks / 2))
                    .Subscribe(this.OnMissedEvents);
        }

        public void Dispose()
        {
            this.watcherManager.WatcherEvent -= this.OnWatcherEvent;
            // Disposing the subscription removes the WatcherEventsMissed handler through the
            // remove delegate given to FromEventPattern.
            this.missedEventSubscription.Dispose();
        }

        private void OnWatcherEvent(object sender, WatcherEventArgs watcherEventArgs)
        {
            lock (this.syncRoot)
            {
                var path = watcherEventArgs.Path;
                // The entry type comes from the event, and both the old and new paths of a rename
                // use it.
                var type = watcherEventArgs.IsFolder ? FileSystemEntryType.Folder : FileSystemEntryType.File;
                var key = new LocalItemKey(path, type);
                var shouldIgnore = this.ShouldIgnore(path, watcherEventArgs.IsFolder);

                if (watcherEventArgs.ChangeType == WatcherChangeType.Renamed)
                {
                    var oldPath = watcherEventArgs.OldPath;
                    var oldPathKey = new LocalItemKey(oldPath, type);
                    var oldPathShouldIgnore = this.ShouldIgnore(oldPath, watcherEventArgs.IsFolder);

                    if (oldPathShouldIgnore && shouldIgnore)
                    {
                        Logger.Trace("Watcher event is ignored. Path: '{0}'. OldPath: '{1}'", path, oldPath);
                        return;
                    }

                    // A move out of an ignored location: the new path is indexed as if it had just
                    // been created.
                    if (oldPathShouldIgnore)
                    {
                        Logger.Trace("Old path is ignored, processing rename as creation. Path: '{0}'. OldPath: '{1}'", path, oldPath);

                        this.queue.Enqueue(new LocalIndexingRequest(key, watcherEventArgs.IsFolder ? IndexingDepth.Complete : IndexingDepth.ItemOnly));
                        return;
                    }

                    // A move into an ignored location: the old path is indexed, which the log
                    // calls a deletion.
                    if (shouldIgnore)
                    {
                        Logger.Trace("New path is ignored, processing rename as deletion. Path: '{0}'. OldPath: '{1}'", path, oldPath);

                        this.queue.Enqueue(new LocalIndexingRequest(oldPathKey, watcherEventArgs.IsFolder ? IndexingDepth.Complete : IndexingDepth.ItemOnly));
                        return;
                    }

                    // Neither path is ignored: a move request is queued, and both paths also get a
                    // delayed index at the same depth.
                    this.queue.Enqueue(new LocalMoveIndexingRequest(key, oldPath));

                    var moveCompleteIndexingDepth = watcherEventArgs.IsFolder ? IndexingDepth.Complete : IndexingDepth.ItemOnly;
                    this.queue.EnqueueForDelayedIndexing(key, moveCompleteIndexingDepth);
                    this.queue.EnqueueForDelayedIndexing(oldPathKey, moveCompleteIndexingDepth);
                    return;
                }

                // Non-rename events on ignored paths are dropped.
                if (shouldIgnore)
                {
                    Logger.Trace("Watcher event is ignored. Path: '{0}'.", path);
                    return;
                }

                // A subtree change is indexed completely, whatever entry type the event reports.
                if (watcherEventArgs.ChangeType == WatcherChangeType.SubTreeChanged)
                {
                    this.queue.Enqueue(new LocalIndexingRequest(key, IndexingDepth.Complete));
                    return;
                }


                // A new folder is indexed item-only now, and queued for a complete index later.
                if (watcherEventArgs.ChangeType == WatcherChangeType.Created && watcherEventArgs.IsFolder)
                {
                    this.queue.Enqueue(new LocalIndexingRequest(key, IndexingDepth.ItemOnly));
                    this.queue.EnqueueForDelayedIndexing(key, IndexingDepth.Complete);
                    return;
                }

                // Every other event indexes folders completely and files item-only.
                var indexingDepth = watcherEventArgs.IsFolder ? IndexingDepth.Complete : IndexingDepth.ItemOnly;
                this.queue.Enqueue(new LocalIndexingRequest(key, indexingDepth));
            }
        }

        private bool ShouldIgnore(LocalPath path, bool isFolder)
        {
            return isFolder
                ? this.fileSystemEntryFilter.ShouldIgnoreFolder(path)
                : this.fileSystemEntryFilter.ShouldIgnoreFile(path);
        }

        private void OnMissedEvents(IList<EventArgs> eventArgs)
        {
            lock (this.syncRoot)
            {
                // Example: a miss at 3s sets the flag when that window ends at 15s. If 15–30s is
                // quiet, the reindex is queued at 30s. If misses keep coming, the flag stays set
                // and nothing is queued until a quiet window.
                if (!this.haveMissedEvents && eventArgs.Any())
                {
                    this.haveMissedEvents = true;
                    return;
                }

                if (this.haveMissedEvents && !eventArgs.Any())
                {
                    this.haveMissedEvents = false;

                    Logger.Info("Local file system events were missed. Full reindexing will be performed.");

                    // Every prepared mapping is reindexed, because the missed-event arguments are
                    // not inspected for paths.
                    foreach (var mapping in this.itemManager.GetPreparedMappings())
                    {
                        this.queue.Enqueue(new LocalIndexingRequest(new LocalItemKey(mapping.LocalPath, FileSystemEntryType.Folder), IndexingDepth.Complete));
                    }
                }
            }
        }
    }
}
