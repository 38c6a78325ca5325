/*
 * Keeps local mapped folders indexed. On start it removes mappings whose folders are gone, points
 * the watcher manager at the rest, queues a complete index request for each, and schedules one
 * task that drains the queue through a set of request processors. Mappings added later wait in a
 * pending list until their mapped folder item leaves the ShouldPrepareMappedFolder state and
 * exists on disk; then they are watched and indexed the same way. indexedMappings records which
 * mappings finished that first complete index, and the status properties and the
 * MappedFolderIndexed event are driven from it, with one lock guarding this shared state.
 */
namespace Sync.Desktop.Core.Indexer.Local.Impl
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Path = System.IO.Path;
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common;
    using Sync.Desktop.Core.Common.Services.Impl;
    using Sync.Desktop.Core.Common.Cryptography;
    using Sync.Desktop.Core.Common.IO;
    using Sync.Desktop.Core.Common.SyncIssues;
    using Sync.Desktop.Core.Common.Tasks;
    using Sync.Desktop.Core.Common.Time;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Diagnostics;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.Events;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Desktop.Core.Items.Indexing;
    using Sync.Desktop.Core.Items.StateMachine;
    using Sync.Desktop.Core.Indexer.Local.EventArguments;
    using Sync.Desktop.Core.Indexer.Local.Impl.Queue;
    using Sync.Desktop.Core.Indexer.Local.Impl.RequestProcessors;
    using Sync.Desktop.Core.Indexer.Local.Impl.Tasks;
    using Sync.Desktop.Core.Indexer.Local.Impl.Watchers;

    using NLog;

    public partial class LocalIndexer : Service, ILocalIndexer, IDiagnosticStateProvider
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IConfigurationManager configurationManager;
        private readonly IFileSystem fileSystem;
        private readonly IBlockingInternalLocalIndexingQueue indexingQueue;
        private readonly IItemManager itemManager;
        private readonly IFileSystemEntryFilter nameFilter;
        private readonly ITaskScheduler taskScheduler;
        private readonly IWatcherManager watcherManager;
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

        /// <summary>
        /// Each known mapped folder, with true once its complete index request has succeeded. A
        /// failed or still-queued request leaves it false.
        /// </summary>
        private readonly Dictionary<LocalPath, bool> indexedMappings = new Dictionary<LocalPath, bool>();
        /// <summary>
        /// Folders announced by MappingChanged that are not yet ready to index. The ItemChanged and
        /// ItemRemoved handlers are attached when the first folder is added and detached when the
        /// last one leaves.
        /// </summary>
        private readonly List<LocalPath> addedNotProcessedMappedFolders = new List<LocalPath>();

        /// <summary>
        /// Guards indexedMappings, addedNotProcessedMappedFolders and the read of localScanner.
        /// Handlers that already hold it call RemoveMapping, which locks again; C# locks are
        /// reentrant, so this nesting does not deadlock.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Null until ScheduleTasks runs.
        /// </summary>
        private ILocalScanner localScanner;

        /// <summary>
        /// Created in DoStart and disposed in DoStop, so DoStop relies on DoStart having run.
        /// </summary>
        private WatcherManagerQueueUpdater watcherManagerQueueUpdater;

        public LocalIndexer(
            ITaskScheduler taskScheduler,
            IFileSystem fileSystem,
            IConfigurationManager configurationManager,
            IItemManager itemManager,
            IWatcherManager watcherManager,
            ITimeService timeService,
            IFileSystemEntryFilter nameFilter,
            IHasher hasher,
            IBlockingInternalLocalIndexingQueue indexingQueue,
            ISyncIssuesTrackingService syncIssuesTrackingService)
        {
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(watcherManager, "watcherManager");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(nameFilter, "nameFilter");
            Guard.NotNull(hasher, "hasher");
            Guard.NotNull(indexingQueue, "indexingQueue");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");

            this.taskScheduler = taskScheduler;
            this.fileSystem = fileSystem;
            this.configurationManager = configurationManager;
            this.itemManager = itemManager;
            this.watcherManager = watcherManager;
            this.nameFilter = nameFilter;
            this.indexingQueue = indexingQueue;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
        }

        public event EventHandler<MappingFolderIndexedEventArgs> MappedFolderIndexed;

        public bool AllMappedFoldersAreIndexed
        {
            get
            {
                lock (this.lockObject)
                {
                    // All returns true on an empty dictionary, so with no mappings every mapped
                    // folder counts as indexed.
                    return this.indexedMappings.Values.All(v => v);
                }
            }
        }

        public bool IsFullScanInProgress
        {
            get
            {
                lock (this.lockObject)
                {
                    // True in three cases: a full scan for any known mapping is still queued, no
                    // scanner exists yet because DoStart has not scheduled tasks, or the scanner
                    // reports a scan running.
                    return this.indexingQueue.HasFullScanQueued(this.indexedMappings.Keys) || this.localScanner == null || this.localScanner.IsFullScanInProgress;
                }
            }
        }

        public bool IsIndexingInProgress
        {
            get
            {
                lock (this.lockObject)
                {
                    // Any queued request of any kind counts as indexing, even when no full scan is
                    // running.
                    return !this.indexingQueue.IsEmpty || this.IsFullScanInProgress;
                }
            }
        }

        /// <summary>
        /// Provides current indexer state in a human readable form.
        /// </summary>
        /// <param name="textWriter">Text writer to write state report to.</param>
        public void CreateStateReport(TextWriter textWriter)
        {
            textWriter.WriteLine("Indexing queue:");
            this.indexingQueue.CreateStateReport(textWriter);
        }

        protected override void DoStart()
        {
            // Mappings whose local folder is missing are removed from the item manager and left
            // out of watching and indexing.
            var mappedFolders = itemManager.GetPreparedMappings().Select(m => m.LocalPath).ToList();
            var removedMappings = new List<LocalPath>();
            foreach (var mappedFolder in mappedFolders)
            {
                if (!this.fileSystem.FolderExists(mappedFolder))
                {
                    Logger.Info("Folder '{0}' does not exist locally. Mapping will be removed.", mappedFolder);
                    this.itemManager.RemoveMapping(mappedFolder);
                    removedMappings.Add(mappedFolder);
                }
            }

            var mappedFoldersToWatch = mappedFolders.Except(removedMappings);

            // Each watched folder's user-data subfolder is passed to the watcher manager as a
            // folder to ignore.
            this.watcherManager.SetWatchers(
                mappedFoldersToWatch.Select(m => m.ToString()).ToArray(),
                GetFoldersToIgnore(mappedFoldersToWatch));

            lock (this.lockObject)
            {
                // Every watched mapping starts as not indexed; the completion callback of its
                // index request sets it to true.
                mappedFoldersToWatch.ForEach(m => this.indexedMappings.Add(m, false));
            }

            // From here on, watcher events are turned into queue requests.
            this.watcherManagerQueueUpdater = new WatcherManagerQueueUpdater(this.watcherManager, this.itemManager, this.indexingQueue, this.nameFilter);

            // ScheduleTasks sets localScanner; until it does, IsFullScanInProgress reports true.
            this.ScheduleTasks();

            foreach (var mappedFolder in mappedFoldersToWatch)
            {
                // Queues one complete-depth request per mapping. Success marks the mapping indexed
                // and raises MappedFolderIndexed.
                this.EnqueueMappingIndexRequest(LocalPath.Create(mappedFolder));
            }

            // These handlers are subscribed last, so mapping changes during the steps above do not
            // reach them.
            this.itemManager.MappingChanged += this.ItemManagerOnMappingChanged;
            this.itemManager.MappingRemoved += this.ItemManagerOnMappingRemoved;
        }

        protected override void DoStop()
        {
            // Handlers are detached first, so no mapping change starts new work while the updater
            // and the task are being stopped.
            this.itemManager.MappingChanged -= this.ItemManagerOnMappingChanged;
            this.itemManager.MappingRemoved -= this.ItemManagerOnMappingRemoved;

            this.watcherManagerQueueUpdater.Dispose();
            // Stops the indexing task that ScheduleTasks added under this group.
            this.taskScheduler.StopTasksByGroup(this.DefaultTaskGroupID);
        }

        private void ItemManagerOnMappingChanged(object sender, MappingChangedEventArgs mappingChangedEventArgs)
        {
            lock (this.lockObject)
            {
                // A mapping that changed into the Removed state is handled the same as a
                // MappingRemoved event.
                if (mappingChangedEventArgs.Mapping.MappingState == MappingState.Removed)
                {
                    this.RemoveMapping(mappingChangedEventArgs.Mapping);
                    return;
                }

                // Mappings already in indexedMappings, including those from start-up, need no
                // further handling.
                if (this.indexedMappings.ContainsKey(mappingChangedEventArgs.Mapping.LocalPath))
                {
                    return;
                }

                // On the first pending folder, attach the item handlers that wait for it to become
                // ready.
                if (!this.addedNotProcessedMappedFolders.Any())
                {
                    this.itemManager.ItemChanged += this.ItemManagerOnItemChanged;
                    this.itemManager.ItemRemoved += this.ItemManagerOnItemRemoved;
                }
                this.addedNotProcessedMappedFolders.Add(mappingChangedEventArgs.Mapping.LocalPath);
            }
        }

        private void ItemManagerOnMappingRemoved(object sender, MappingRemovedEventArgs mappingRemovedEventArgs)
        {
            lock (this.lockObject)
            {
                this.RemoveMapping(mappingRemovedEventArgs.Mapping);
            }
        }

        private void ItemManagerOnItemChanged(object sender, ItemChangedEventArgs itemChangedEventArgs)
        {
            // Only an item whose local path equals a pending mapped folder can match.
            var itemPath = itemChangedEventArgs.Item.PathMapping.LocalPath;
            lock (this.lockObject)
            {
                // A newly mapped folder is indexed once it is prepared and exists locally.
                if (itemPath == null || !this.addedNotProcessedMappedFolders.Contains(itemPath) ||
                    itemChangedEventArgs.Item.State == ItemState.ShouldPrepareMappedFolder || !this.fileSystem.FolderExists(itemPath))
                {
                    return;
                }

                // The folder leaves the pending list under the lock, so a second ItemChanged for
                // it is ignored. The last folder to leave detaches both item handlers.
                this.addedNotProcessedMappedFolders.Remove(itemPath);
                if (!this.addedNotProcessedMappedFolders.Any())
                {
                    this.itemManager.ItemChanged -= this.ItemManagerOnItemChanged;
                    this.itemManager.ItemRemoved -= this.ItemManagerOnItemRemoved;
                }
            }

            // Called outside the lock. AddMappedFolderIndexer takes the lock itself and skips
            // folders already in indexedMappings.
            this.AddMappedFolderIndexer(itemPath);
        }

        private void ItemManagerOnItemRemoved(object sender, ItemRemovedEventArgs itemRemovedEventArgs)
        {
            lock (this.lockObject)
            {
                var itemPath = itemRemovedEventArgs.ItemDto.PathMapping.LocalPath;
                // Drops the removed item's path from the pending list; Remove does nothing if the
                // path is absent.
                this.addedNotProcessedMappedFolders.Remove(itemPath);
                if (!this.addedNotProcessedMappedFolders.Any())
                {
                    this.itemManager.ItemChanged -= this.ItemManagerOnItemChanged;
                    this.itemManager.ItemRemoved -= this.ItemManagerOnItemRemoved;
                }
            }
        }

        private void RemoveMapping(MappingDto mapping)
        {
            try
            {
                // Watching stops first, then the mapping is forgotten, then queued requests under
                // its path are taken out of the queue.
                this.watcherManager.RemoveWatchers(new[] {mapping.LocalPath.ToString()});

                lock (this.lockObject)
                {
                    this.indexedMappings.Remove(mapping.LocalPath);
                }

                var requests = this.indexingQueue.ExtractRequestsForPath(mapping.LocalPath);

                foreach (var request in requests)
                {
                    Logger.Debug("Forcibly fail retrieved request for '{0}'.", request.ItemKey.Path);
                    // Each extracted request is completed as failed so that its callback still
                    // runs. For the mapping's own index request, a failure changes no entry in
                    // indexedMappings.
                    request.OnIndexingComplete(false);
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so this handler does not throw back into the
                // item manager.
                Logger.Error(exception, "Couldn't process MappingRemoved event");
            }
        }

        private void EnqueueMappingIndexRequest(LocalPath localPath)
        {
            // The key's path is what the completion callback later uses to find the entry in
            // indexedMappings.
            var indexingRequest = new LocalIndexingRequest(
                new LocalItemKey(LocalPath.Create(localPath), FileSystemEntryType.Folder),
                IndexingDepth.Complete,
                this.OnMappingFolderIndexRequestCompleted);

            this.indexingQueue.Enqueue(indexingRequest);
        }

        private void OnMappingFolderIndexRequestCompleted(LocalItemKey itemKey, bool successfull)
        {
            // A failed request changes nothing: the mapping stays false and no event is raised.
            if (successfull)
            {
                lock (this.lockObject)
                {
                    this.indexedMappings[itemKey.Path] = true;
                }

                // The event is raised after the lock is released.
                this.RaiseEvent(this.MappedFolderIndexed, new MappingFolderIndexedEventArgs(itemKey.Path));
            }
        }

        private void AddMappedFolderIndexer(LocalPath localPath)
        {
            try
            {
                List<LocalPath> watchedFolders;
                lock (this.lockObject)
                {
                    // Guards against indexing a folder twice, for example one already added at
                    // start-up.
                    if (this.indexedMappings.ContainsKey(localPath))
                    {
                        return;
                    }

                    this.indexedMappings.Add(localPath, false);
                    // Takes a snapshot of all mapped folders under the lock, so the watcher call
                    // below gets a stable copy of the full set and not just the new folder.
                    watchedFolders = this.indexedMappings.Keys.ToList();
                }
                // The index request is queued before the watchers are updated.
                this.EnqueueMappingIndexRequest(localPath);
                this.watcherManager.SetWatchers(watchedFolders.Select(m => m.ToString()).ToArray(), GetFoldersToIgnore(watchedFolders));
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Couldn't add mapped folder indexer");
            }
        }

        /// <summary>
        /// The application data folder that MappingApplicationDataManager keeps in each mapped folder is not indexed.
        /// </summary>
        private static string[] GetFoldersToIgnore(IEnumerable<LocalPath> mappedFolders)
        {
            // Example: for a mapped folder D:\Sync, the ignored entry is D:\Sync combined with
            // SpecialFileNames.UserDataInMappedFolder as one subfolder path.
            return mappedFolders.Select(m => Path.Combine(m.ToString(), SpecialFileNames.UserDataInMappedFolder)).ToArray();
        }

        private void ScheduleTasks()
        {
            var defaultRequestProcessor = new DefaultRequestProcessor(
                this.fileSystem,
                this.itemManager,
                this.nameFilter,
                this.indexingQueue,
                this.syncIssuesTrackingService);

            // The default processor is listed last.
            var requestProcessors = new IRequestProcessor[]
                {
                    new FileHashUpdateRequestProcessor(this.fileSystem, this.itemManager, this.indexingQueue),
                    new LocalFileFlushMetaDataRequestProcessor(this.itemManager, this.indexingQueue, this.fileSystem),
                    new MoveRequestProcessor(this.itemManager, this.indexingQueue, this.fileSystem),
                    defaultRequestProcessor
                };
            // The default processor also serves as the local scanner that IsFullScanInProgress
            // asks.
            this.localScanner = defaultRequestProcessor;

            var indexFileSystemTask = new IndexLocalItemsTask(
                this.indexingQueue,
                requestProcessors);
            // A single task works the queue with these processors. It runs in DefaultTaskGroupID
            // so that DoStop can stop it.
            this.taskScheduler.AddTask(indexFileSystemTask, this.DefaultTaskGroupID, TimeSpan.Zero);
        }
    }
}
