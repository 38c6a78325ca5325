/*
 * Coordinates the in-memory item map and its helpers behind one lock with read and write modes.
 * Each single change runs through Update: it takes the write lock, lets the updater apply the
 * change, then commits. A commit recalculates states, saves changes and raises
 * ItemsForSyncingAdded when any state has items waiting. Queries run through Read under the read
 * lock and mostly return DTO copies. Batch updaters keep the write lock until they are disposed
 * and commit then. A scheduled task drains the updater's repository transaction queue every
 * second, and once more on stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Impl.Services;
using Sync.Desktop.Core.Items.Impl.Services.Batch;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.Queries;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Items.UnsupportedNames;

namespace Sync.Desktop.Core.Items.Impl
{
    /// <summary>
    /// The items: the in-memory tree of files and folders with their server and local versions, persisted in the items
    /// database. Every change goes through here under the item lock; after each change the item states are recalculated
    /// by the state machines and the changes are queued for the database and raised as events.
    /// </summary>
    public class ItemManager : Service, IItemManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The minimum batch of 1 goes to every queue task; the one-second period is used only when
        /// DoStart schedules the task.
        /// </summary>
        private static readonly int DefaultItemRepositoryTransactionQueueMinBatchSize = 1;
        private static readonly TimeSpan DefaultItemRepositoryTransactionQueueTaskPeriod = TimeSpan.FromSeconds(1);

        /// <summary>The top-level folders of the user's file space that the client offers to sync.</summary>
        private static readonly TopLevelFoldersName[] SyncableTopLevelFolders =
        {
            TopLevelFoldersName.SyncFolderName, TopLevelFoldersName.Desktop, TopLevelFoldersName.Documents, TopLevelFoldersName.Downloads,
            TopLevelFoldersName.Music, TopLevelFoldersName.Pictures, TopLevelFoldersName.Videos
        };

        /// <summary>
        /// Holds the items and mappings. The name conflict manager, path generator, factory,
        /// updater and activity manager all share this one instance, so a change made by the
        /// updater is visible to queries at once.
        /// </summary>
        private readonly ItemMap map;
        private readonly ItemStateProvider itemStateProvider;
        private readonly ItemProcessingManager itemProcessingManager;
        /// <summary>
        /// The single lock guarding map and the helpers. It is also handed to activityManager, and
        /// AcquireLock exposes it to callers.
        /// </summary>
        private readonly LockManager lockManager = new LockManager();
        private readonly ItemLocalPathGenerator itemLocalPathGenerator;
        private readonly NameConflictManager nameConflictManager;
        private readonly ItemFactory itemFactory;
        private readonly ItemStateMachineManager itemStateMachineManager;
        private readonly ItemUpdater updater;
        private readonly ItemActivityManager activityManager;
        private readonly IItemRepository itemRepository;
        private readonly IMappingSettingsManager mappingSettingsManager;
        private readonly ISelectiveSyncSettingsManager selectiveSyncSettingsManager;
        private readonly ShareInvitationManager shareInvitationManager;
        private readonly IFileSystemEntryFilter fileSystemEntryFilter;
        private readonly ISyncScheduleProvider syncScheduleProvider;
        private readonly IItemManagerConfigurationProvider configurationProvider;
        private readonly ITaskScheduler taskScheduler;
        private readonly ITimeService timeService;

        public ItemManager(
            IItemRepository itemRepository,
            IItemManagerConfigurationProvider configurationProvider,
            IFileSystemEntryFilter fileSystemEntryFilter,
            ISyncScheduleProvider syncScheduleProvider,
            ISupportedPathsManager supportedPathsManager,
            IMappingValidator mappingValidator,
            ISelectiveSyncSettingsManager selectiveSyncSettingsManager,
            IMappingSettingsManager mappingSettingsManager,
            IFileNameGenerator fileNameGenerator,
            ITaskScheduler taskScheduler,
            ITimeService timeService)
        {
            Guard.NotNull(itemRepository, "itemRepository");
            Guard.NotNull(configurationProvider, "configurationProvider");
            Guard.NotNull(mappingSettingsManager, "mappingSettingsManager");
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(timeService, "timeService");

            this.itemRepository = itemRepository;
            this.mappingSettingsManager = mappingSettingsManager;
            this.selectiveSyncSettingsManager = selectiveSyncSettingsManager;
            this.fileSystemEntryFilter = fileSystemEntryFilter;
            this.syncScheduleProvider = syncScheduleProvider;
            this.configurationProvider = configurationProvider;
            this.taskScheduler = taskScheduler;
            this.timeService = timeService;

            map = new ItemMap();
            // Shared by the factory and the updater; CompleteActivity reads its set of items with
            // failed activities.
            itemStateProvider = new ItemStateProvider();
            // Shared by the state machine manager, the updater and the activity manager; Commit
            // and the provider queries read its per-state work lists.
            itemProcessingManager = new ItemProcessingManager();
            nameConflictManager = new NameConflictManager(map);
            itemLocalPathGenerator = new ItemLocalPathGenerator(map, fileNameGenerator);
            // Helpers are built in dependency order: map first, then those that read it, then
            // updater, which needs most of them, and then activityManager, which needs updater.
            itemFactory = new ItemFactory(map, nameConflictManager, itemStateProvider, new UserIdentityProvider(configurationProvider),
                supportedPathsManager, fileSystemEntryFilter, syncScheduleProvider);
            itemStateMachineManager = new ItemStateMachineManager(nameConflictManager, itemProcessingManager, selectiveSyncSettingsManager);
            shareInvitationManager = new ShareInvitationManager(itemRepository);
            updater = new ItemUpdater(map, itemLocalPathGenerator, itemStateProvider, itemProcessingManager, itemFactory, shareInvitationManager,
                nameConflictManager, itemRepository, fileSystemEntryFilter, configurationProvider, itemStateMachineManager, syncScheduleProvider,
                mappingValidator, selectiveSyncSettingsManager, mappingSettingsManager);
            activityManager = new ItemActivityManager(map, itemProcessingManager, updater, lockManager);

            // Helper events are forwarded through this manager's own events, so subscribers attach
            // in one place.
            updater.ItemChanged += (s, e) => this.RaiseEvent(ItemChanged, e);
            updater.ItemRemoved += (s, e) => this.RaiseEvent(ItemRemoved, e);
            updater.ShareInvitationChanged += (s, e) => this.RaiseEvent(ShareInvitationChanged, e);
            updater.ShareInvitationRemoved += (s, e) => this.RaiseEvent(ShareInvitationRemoved, e);
            updater.MappingChanged += (s, e) => this.RaiseEvent(MappingChanged, e);
            updater.MappingRemoved += (s, e) => this.RaiseEvent(MappingRemoved, e);
            itemStateMachineManager.SyncIssuesReported += (s, e) => this.RaiseEvent(SyncIssueReported, e);
            // Runs last, after every field is set, so the validator receives a fully built
            // manager.
            mappingValidator.Initialize(this);
        }

        #region Events

        public event EventHandler<ItemChangedEventArgs> ItemChanged;
        public event EventHandler<ShareInvitationChangedEventArgs> ShareInvitationChanged;
        public event EventHandler<ItemRemovedEventArgs> ItemRemoved;
        public event EventHandler<ShareInvitationRemovedEventArgs> ShareInvitationRemoved;
        public event EventHandler<ItemsForSyncingAddedEventArgs> ItemsForSyncingAdded;
        public event EventHandler<ActivityStartedEventArgs> ActivityStarted;
        public event EventHandler<ActivityCompletedEventArgs> ActivityCompleted;
        public event EventHandler<AggregationFinishedEventArgs> AggregationFinished;
        public event EventHandler<SyncIssuesReportedEventArgs> SyncIssueReported;
        public event EventHandler<MappingChangedEventArgs> MappingChanged;
        public event EventHandler<MappingRemovedEventArgs> MappingRemoved;

        #endregion

        #region Properties

        public long LastChangeSequenceNumber => updater.LastChangeSequenceNumber;

        /// <summary>
        /// True when any item both needs sync and has sync enabled. It scans every item under the
        /// read lock, so its cost grows with the item count.
        /// </summary>
        public bool IsSyncNeeded
        {
            get
            {
                using (AcquireLock(LockMode.Read))
                {
                    return map.GetItems().Any(item => item.NeedsSync && item.IsSyncEnabled);
                }
            }
        }

        /// <summary>
        /// Read without taking the lock, unlike IsSyncNeeded.
        /// </summary>
        public long ItemsCount => map.ItemsCount;

        #endregion

        #region Loading

        /// <summary>Loads the mappings and the items from their databases (started before the item manager).</summary>
        protected override void DoStart()
        {
            // Loading and first-run setup share one write lock and end in one Commit, so no reader
            // sees a half-loaded tree.
            using (AcquireLock(LockMode.Write))
            {
                foreach (var mappingSetting in mappingSettingsManager.GetAll())
                {
                    map.AddMapping(new Mapping(mappingSetting.LocalPath, mappingSetting.ServerPath, mappingSetting.FileSpacePath, mappingSetting.MappingState));
                }

                var loader = new ItemLoader(itemRepository, map, itemFactory, nameConflictManager, fileSystemEntryFilter, syncScheduleProvider,
                    itemStateMachineManager, shareInvitationManager);
                // Invitations found while loading are reported through the same event as later
                // invitation changes.
                loader.ShareInvitationLoaded += (s, e) => this.RaiseEvent(ShareInvitationChanged, e);
                loader.LoadItems();
                loader.LoadInvitations();

                // No file space folder after loading means nothing was stored. The default file
                // space folder, the top-level folders and the mappings are then built.
                if (map.CurrentUserFileSpaceFolder == null)
                {
                    Logger.Info("No items stored yet: creating the current user's file space folder.");
                    var fileSpaceFolder = itemFactory.CreateCurrentUserFileSpaceFolder(Guid.NewGuid());
                    // Gives the new folder server metadata with the minimum creation date before
                    // any server data arrives.
                    fileSpaceFolder.SetVersionMetadata(ItemVersionType.Server, FolderMetadata.Default);
                    foreach (var topLevelFolderName in SyncableTopLevelFolders)
                    {
                        itemFactory.CreateTopLevelFolder(Guid.NewGuid(), topLevelFolderName).SetVersionMetadata(ItemVersionType.Server, FolderMetadata.Default);
                    }
                    // Mappings loaded from settings are marked initial and applied to the new
                    // items one at a time.
                    foreach (var loadedMapping in map.GetMappings())
                    {
                        loadedMapping.MarkAsInitial();
                        updater.UpdateItemsWithNewMapping(loadedMapping);
                    }
                    // Only default mappings whose server path is not already mapped are added. A
                    // mapping loaded above therefore wins over a configured default with the same
                    // server path.
                    foreach (var mapping in configurationProvider.Configuration.DefaultMappings.Where(m => map.FindMappingByServerPath(m.ServerPath) == null))
                    {
                        updater.AddMapping(mapping.LocalPath, mapping.ServerPath, mapping.FileSpacePath);
                    }

                    // Recalculates the file space folder's state before the commit below.
                    itemStateMachineManager.RecalculateItemState(fileSpaceFolder);
                }

                // Runs on every start, not only on first run, so whatever loading left pending is
                // recalculated and saved.
                Commit();
            }

            // Scheduled after the lock is released, with TimeSpan.Zero and the one-second period.
            taskScheduler.AddTask(CreateProcessRepositoryTransactionQueueTask(), DefaultTaskGroupID, TimeSpan.Zero, DefaultItemRepositoryTransactionQueueTaskPeriod, null);
        }

        /// <summary>Stops the queue's task and writes what is still pending to the items database.</summary>
        protected override void DoStop()
        {
            // The periodic task is stopped first so that it cannot run alongside the final drain
            // below.
            taskScheduler.StopTasksByGroup(DefaultTaskGroupID);
            // A fresh task run synchronously writes whatever transactions are still queued before
            // the service stops.
            CreateProcessRepositoryTransactionQueueTask().Run();
            base.DoStop();
        }

        private ProcessRepositoryTransactionQueueTask CreateProcessRepositoryTransactionQueueTask()
        {
            // Every task gets the updater's shared queue, so the scheduled runs and the stop-time
            // run drain the same queue.
            return new ProcessRepositoryTransactionQueueTask(updater.RepositoryTransactionQueue, timeService, DefaultItemRepositoryTransactionQueueMinBatchSize, TimeSpan.Zero);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Every caller holds the write lock when calling this. States are recalculated first, so
        /// any changes that recalculation makes are in place before SaveChanges runs.
        /// </summary>
        private void Commit()
        {
            updater.RecalculateStates();
            updater.SaveChanges();

            // Raised while the write lock is still held, whenever any state has items to process
            // after the commit, not only when new items arrived.
            if (itemProcessingManager.GetStatesToProcess().Length > 0)
            {
                this.RaiseEvent(ItemsForSyncingAdded, new ItemsForSyncingAddedEventArgs());
            }
        }

        /// <summary>
        /// Wraps each single change as write lock, change, then Commit. If update throws, Commit is
        /// skipped and the using block still releases the lock.
        /// </summary>
        private void Update(Action update)
        {
            using (AcquireLock(LockMode.Write))
            {
                update();
                Commit();
            }
        }

        /// <summary>
        /// Results must be materialised inside read, as every caller does with ToArray or Count,
        /// because the lock is released once read returns.
        /// </summary>
        private T Read<T>(Func<T> read)
        {
            using (AcquireLock(LockMode.Read))
            {
                return read();
            }
        }

        /// <summary>
        /// Null in, null out, so lookups that find nothing return a null DTO.
        /// </summary>
        private static ItemDto ToDto(IInternalItem item)
        {
            return item?.ConvertToDto();
        }

        /// <summary>
        /// Called under the write lock after the activity manager has picked the items. Commit and
        /// ActivityStarted happen only when at least one item started; with none, an empty array is
        /// returned without a commit.
        /// </summary>
        private ItemDto[] StartActivities(IInternalItem[] items, ItemActivityStartInfo startInfo)
        {
            if (items.Length > 0)
            {
                Commit();
                this.RaiseEvent(ActivityStarted, new ActivityStartedEventArgs(startInfo.ActivityType, items.Select(i => i.PathMapping)));
            }

            return items.Select(ToDto).ToArray();
        }

        /// <summary>
        /// Throws ItemException for an unknown ID, whereas map.FindItem returns null.
        /// </summary>
        private IInternalItem GetItem(Guid itemID)
        {
            var item = map.FindItem(itemID);
            if (item == null)
            {
                throw new ItemException("Cannot find item " + itemID);
            }

            return item;
        }

        #endregion

        #region IItemManager

        /// <summary>
        /// Taken under the read lock, so the value is never read in the middle of an Update or an
        /// open batch.
        /// </summary>
        public LocalRevision GetLocalRevision()
        {
            return Read(() => updater.LocalRevision);
        }

        /// <summary>
        /// Callers must dispose the returned handle to release the lock; batch updaters keep theirs
        /// for their whole lifetime.
        /// </summary>
        public IDisposable AcquireLock(LockMode lockMode)
        {
            return lockManager.AcquireLock(lockMode);
        }

        /// <summary>
        /// Until the caller completes the returned batch, every other read and write on this
        /// manager waits on the held write lock.
        /// </summary>
        public IFolderUpdater<LocalPath> BeginUpdateLocalFolder(LocalPath topFolderPath, FolderMetadata topFolderMetadata, LocalRevision originalRevision)
        {
            return BeginBatch(new LocalFolderUpdater(topFolderPath, topFolderMetadata, originalRevision, map, updater));
        }

        public IServerSyncFolderUpdater BeginUpdateCurrentUserServerFileSpace(long revision, FolderUpdateDepth depth)
        {
            return BeginBatch(new ServerSyncFolderUpdater(revision, depth, map, updater));
        }

        public IServerFolderUpdater BeginUpdateServerLinkedFolder(ServerPath path, GuidIdentity userIdentity, long linkedFolderRevision, FolderUpdateDepth depth)
        {
            return BeginBatch(new ServerLinkedFolderUpdater(path, userIdentity, linkedFolderRevision, depth, map, updater));
        }

        private T BeginBatch<T>(T batchUpdater) where T : BatchUpdater
        {
            // The batch holds the write lock until it is disposed; its completion commits the changes.
            var itemLock = AcquireLock(LockMode.Write);
            try
            {
                // The lock is wrapped before Start, so once the batch is returned its disposal is
                // the way the lock gets committed and released.
                batchUpdater.Lock = new CommitOnDispose(this, itemLock);
                batchUpdater.Start();
                return batchUpdater;
            }
            catch
            {
                // If Start throws, the caller never receives the batch, so the lock is released
                // here without a commit; otherwise it would stay held.
                itemLock.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Pairs a batch's write lock with a final Commit. Dispose commits while still holding the
        /// lock and releases the lock even when Commit throws. Clearing the field makes any later
        /// Dispose do nothing.
        /// </summary>
        private sealed class CommitOnDispose : IDisposable
        {
            private readonly ItemManager itemManager;
            private IDisposable itemLock;

            public CommitOnDispose(ItemManager itemManager, IDisposable itemLock)
            {
                this.itemManager = itemManager;
                this.itemLock = itemLock;
            }

            public void Dispose()
            {
                if (itemLock == null)
                {
                    return;
                }

                try
                {
                    itemManager.Commit();
                }
                finally
                {
                    itemLock.Dispose();
                    itemLock = null;
                }
            }
        }

        /// <summary>
        /// Each method from here that calls Update applies one updater change under the write lock
        /// and commits it. This one swaps lastEventDate and metadata to match the updater's
        /// parameter order.
        /// </summary>
        public void SetServerVersionMetadata(ServerPath path, ServerPath fileSpacePath, FileSystemEntryMetadata metadata, DateTime? lastEventDate,
            GuidIdentity userIdentity, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.SetServerVersionMetadata(path, fileSpacePath, lastEventDate, metadata, userIdentity, revision, revisionUpdateOption));
        }

        public void MarkServerVersionAsNonexistent(ServerItemKey itemKey, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision,
            GuidIdentity userIdentity = null)
        {
            Update(() => updater.MarkServerVersionAsNonexistent(itemKey, revision, revisionUpdateOption, userIdentity));
        }

        public void SetServerFileLock(ServerFileLock fileLock, ServerPath fileSpacePath, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.SetServerFileLock(fileLock, fileSpacePath, revision, revisionUpdateOption));
        }

        public void RemoveServerFileLock(ServerPath path, ServerPath fileSpacePath, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.RemoveServerFileLock(path, fileSpacePath, revision, revisionUpdateOption));
        }

        public void SetPermission(ServerItemKey itemKey, Permission permission, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.SetPermission(itemKey, permission, revision, revisionUpdateOption));
        }

        public void RemovePermission(ServerItemKey itemKey, Identity identity, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.RemovePermission(itemKey, identity, revision, revisionUpdateOption));
        }

        public void SetServerFileSpaceRevision(ServerPath path, long revision)
        {
            Update(() => updater.SetServerFileSpaceRevision(path, revision));
        }

        public long GetServerFileSpaceRevision(ServerPath path)
        {
            return Read(() => updater.GetServerFileSpaceRevision(path));
        }

        public void SetLocalVersionMetadata(LocalPath path, FileSystemEntryMetadata metadata, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.SetLocalVersionMetadata(path, metadata, originalRevision, revisionUpdateOption));
        }

        public void MarkLocalVersionAsNonexistent(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.MarkLocalVersionAsNonexistent(itemKey, originalRevision, revisionUpdateOption));
        }

        public void MarkNotMappedLocalVersionAsNonexistent(ServerItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            // The bool chooses the scope: false marks only this item, and the next method passes
            // true for the whole subtree.
            Update(() => updater.MarkNotMappedLocalVersionAsNonexistent(itemKey, false, originalRevision, revisionUpdateOption));
        }

        public void MarkNotMappedLocalVersionAsNonexistentInSubtree(ServerItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.MarkNotMappedLocalVersionAsNonexistent(itemKey, true, originalRevision, revisionUpdateOption));
        }

        public void MarkLocalVersionAsNotMapped(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.MarkLocalVersionAsNotMapped(itemKey, originalRevision, revisionUpdateOption));
        }

        public void UnmapItemLocally(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.UnmapItemLocally(itemKey, originalRevision, revisionUpdateOption));
        }

        public void NotifyAboutServerMove(ServerPath oldPath, ServerPath newPath, ServerPath fileSpacePath, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.MoveServerItem(oldPath, newPath, fileSpacePath, revision, revisionUpdateOption));
        }

        public void NotifyAboutLocalMove(LocalPath oldPath, LocalPath newPath, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.MoveLocalItem(oldPath, newPath, originalRevision, revisionUpdateOption));
        }

        public void BreakPendingMovesInSubTree(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.BreakPendingMovesInSubTree(itemKey, originalRevision, revisionUpdateOption));
        }

        /// <summary>
        /// The action runs on the live items rather than DTO copies, and only while the read lock
        /// is held; items that are not T are skipped.
        /// </summary>
        public void ForEachItem<T>(IItemQueryWithOptions<T> query, Action<T> action) where T : class, IItem
        {
            Guard.NotNull(action, "action");

            using (AcquireLock(LockMode.Read))
            {
                map.FindItems(query).OfType<T>().ForEach(action);
            }
        }

        /// <summary>
        /// Returns null when no activity started for the key; otherwise it returns the started
        /// item's DTO after the commit.
        /// </summary>
        public ItemDto StartActivity<TPath>(ItemKeyBase<TPath> itemKey, ItemActivityStartInfo startInfo) where TPath : Path
        {
            using (AcquireLock(LockMode.Write))
            {
                var item = activityManager.StartActivity(itemKey, startInfo);
                return item == null ? null : StartActivities(new[] { item }, startInfo).Single();
            }
        }

        public ItemDto[] StartActivity<T>(IItemQueryWithOptions<T> query, ItemActivityStartInfo startInfo) where T : class, IItem
        {
            using (AcquireLock(LockMode.Write))
            {
                return StartActivities(activityManager.StartActivity(query, startInfo), startInfo);
            }
        }

        public ItemDto[] StartActivity<T>(ItemState itemState, int maxItemCount, ItemActivityStartInfo startInfo) where T : class, IItem
        {
            using (AcquireLock(LockMode.Write))
            {
                return StartActivities(activityManager.StartActivity<T>(itemState, maxItemCount, startInfo), startInfo);
            }
        }

        public ItemDto[] StartActivity<T, TKey>(ItemState itemState, int maxItemCount, ItemActivityStartInfo startInfo, Func<T, TKey> ordering) where T : class, IItem
        {
            using (AcquireLock(LockMode.Write))
            {
                return StartActivities(activityManager.StartActivity(itemState, maxItemCount, startInfo, ordering), startInfo);
            }
        }

        public void CompleteActivity(Guid itemID, ItemActivityCompletionInfo completionInfo)
        {
            CompleteActivity(new[] { itemID }, completionInfo);
        }

        /// <summary>
        /// Path mappings are captured before completion, so the event can list the items whatever
        /// completion does to them; IDs not in the map are skipped. ActivityCompleted is raised
        /// after the lock is released, unlike ActivityStarted.
        /// </summary>
        public void CompleteActivity(IEnumerable<Guid> itemIDs, ItemActivityCompletionInfo completionInfo)
        {
            Guard.NotNull(itemIDs, "itemIDs");
            Guard.NotNull(completionInfo, "completionInfo");

            List<PathMapping> pathMappings;
            bool hasFailedActivities;
            using (AcquireLock(LockMode.Write))
            {
                // Materialised once because itemIDs is enumerated twice.
                var ids = itemIDs.ToList();
                pathMappings = ids.Select(map.FindItem).Where(i => i != null).Select(i => i.PathMapping).ToList();
                activityManager.CompleteActivity(ids, completionInfo);
                Commit();
                // Read after Commit so it reflects the recalculated states. It is true if any item
                // has a failed activity, not only the items just completed.
                hasFailedActivities = itemStateProvider.ItemsWithFailedActivities.Count > 0;
            }

            this.RaiseEvent(ActivityCompleted, new ActivityCompletedEventArgs(hasFailedActivities, completionInfo.ActivityState, completionInfo.ActivityType, pathMappings));
        }

        public int GetPendingDeleteCount(ItemActivityStartInfo startInfo, int maxItems)
        {
            return Read(() => activityManager.GetPendingDeleteCount(startInfo, maxItems));
        }

        public ItemDto[] StartServerDeleteActivity(ItemActivityStartInfo startInfo)
        {
            using (AcquireLock(LockMode.Write))
            {
                return StartActivities(activityManager.StartServerDeleteActivity(startInfo), startInfo);
            }
        }

        public ItemDto[] StartLocalDeleteActivity(ItemActivityStartInfo startInfo, int maxItems)
        {
            using (AcquireLock(LockMode.Write))
            {
                return StartActivities(activityManager.StartLocalDeleteActivity(startInfo, maxItems), startInfo);
            }
        }

        /// <summary>
        /// Commits without raising ActivityStarted, unlike the other start methods, and returns
        /// null when no item was picked.
        /// </summary>
        public ItemDto StartResolveNameConflictActivity(TimeSpan startTime, TimeSpan retryDelay)
        {
            using (AcquireLock(LockMode.Write))
            {
                var item = activityManager.StartResolveNameConflictActivity(startTime, retryDelay);
                if (item == null)
                {
                    return null;
                }

                Commit();
                return ToDto(item);
            }
        }

        /// <summary>
        /// Path checks run against the map as it is under the read lock; the answer may no longer
        /// hold after the lock is released.
        /// </summary>
        public bool IsPathAvailable(LocalPath path)
        {
            return Read(() => itemLocalPathGenerator.IsPathAvailable(path));
        }

        public LocalPath GetNextAvailablePath(LocalPath initialPath, FileSystemEntryType entryType)
        {
            return Read(() => itemLocalPathGenerator.GetNextAvailablePath(initialPath, entryType));
        }

        public void ResolveVersionConflict(Guid itemID, FileHash conflictFileHash)
        {
            Update(() => updater.ResolveVersionConflict(itemID, conflictFileHash));
        }

        public bool ShouldResolveNameConflict(Guid itemID)
        {
            return Read(() => nameConflictManager.ShouldResolveNameConflict(itemID));
        }

        public void ResolveNameConflict(Guid itemID, string newName)
        {
            Update(() => updater.ResolveNameConflict(itemID, newName));
        }

        public bool HasUnicodeEquivalentNameConflict(Guid itemID)
        {
            // GetItem throws ItemException for an unknown ID instead of returning false.
            return Read(() => GetItem(itemID).HasUnicodeEquivalentNameConflict);
        }

        public bool HasAlternateNameConflict(Guid itemID)
        {
            return Read(() => GetItem(itemID).HasAlternateNameConflict);
        }

        public void LinkFolder(ServerPath path, ServerPath linkPath, DateTime? linkCreationDate, long syncFolderRevision, bool isSyncedByDefault,
            RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            // Passes the same values in a different order: the revision and option come before the
            // link date and the default-sync flag.
            Update(() => updater.LinkFolder(path, linkPath, syncFolderRevision, revisionUpdateOption, linkCreationDate, isSyncedByDefault));
        }

        public void UpdateLinkedFolder(ServerPath linkPath, ServerPath targetPath, long revision, RevisionUpdateOption revisionUpdateOption)
        {
            Update(() => updater.UpdateLinkedFolder(linkPath, targetPath, revision, revisionUpdateOption));
        }

        public void UnlinkFolder(ServerPath path, long syncFolderRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Update(() => updater.UnlinkFolder(path, syncFolderRevision, revisionUpdateOption));
        }

        public void ChangeSelectiveSyncSettings(ServerPath path, ServerPath fileSpacePath, SelectiveSyncState syncState)
        {
            // A single change becomes a one-entry dictionary keyed as a folder, so both overloads
            // share one path.
            ChangeSelectiveSyncSettings(new Dictionary<ServerItemKey, SelectiveSyncState> { { new ServerItemKey(path, fileSpacePath, FileSystemEntryType.Folder), syncState } });
        }

        /// <summary>
        /// All entries are applied in one Update and one Commit. An unknown key throws
        /// ItemNotFoundException partway through the loop; entries handled before it have already
        /// changed settings and items, and Commit is skipped.
        /// </summary>
        public void ChangeSelectiveSyncSettings(Dictionary<ServerItemKey, SelectiveSyncState> itemsToChangeSync)
        {
            Guard.NotNull(itemsToChangeSync, "itemsToChangeSync");

            Update(() =>
            {
                foreach (var pair in itemsToChangeSync)
                {
                    var item = map.FindMappedItem(pair.Key);
                    if (item == null)
                    {
                        throw new ItemNotFoundException(pair.Key.Path);
                    }

                    ChangeItemSync(item, pair.Value);
                }
            });
        }

        public void ChangeSelectiveSyncSettingsByEffectivePaths(Dictionary<ServerPath, SelectiveSyncState> itemsToChangeSync)
        {
            Guard.NotNull(itemsToChangeSync, "itemsToChangeSync");

            Update(() =>
            {
                foreach (var pair in itemsToChangeSync)
                {
                    // Every item with this effective path gets the new state; no match throws
                    // ItemNotFoundException.
                    var items = map.GetItemsByEffectivePath(pair.Key).ToList();
                    if (items.Count == 0)
                    {
                        throw new ItemNotFoundException(pair.Key);
                    }

                    items.ForEach(item => ChangeItemSync(item, pair.Value));
                }
            });
        }

        /// <summary>
        /// The setting is stored under the item's own server path and file space path, even when
        /// the item was found by effective path. It is stored before the updater applies it, and
        /// the marks make the surrounding Update's Commit recalculate the item, its descendants and
        /// its ancestors.
        /// </summary>
        private void ChangeItemSync(IInternalItem item, SelectiveSyncState syncState)
        {
            selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(item.ServerPath, item.ServerFileSpacePath, syncState));
            updater.EnsureSelectiveSyncSettingsApplied(item);

            item.MarkItemAndDescendantsAndAncestorsForRecalculation();
        }

        public void MapLinkedFolder(ServerPath path, FolderMetadata metadata)
        {
            Update(() => updater.MapLinkedFolder(path, metadata));
        }

        public void UnmapLinkedFolder(ServerPath path)
        {
            Update(() => updater.UnmapLinkedFolder(path));
        }

        public void AddServerItemTag(ServerItemKey itemKey, long revision, string tagName)
        {
            Update(() => updater.AddServerItemTag(itemKey, revision, tagName));
        }

        public void RemoveServerItemTag(ServerItemKey itemKey, long revision, string tagName)
        {
            Update(() => updater.RemoveServerItemTag(itemKey, revision, tagName));
        }

        public void DeleteShare(ServerPath targetPath, long revision, ServerPath fileSpacePath, RevisionUpdateOption revisionUpdateOption)
        {
            Update(() => updater.DeleteShare(targetPath, revision, fileSpacePath, revisionUpdateOption));
        }

        public void UpdateShare(ShareInvitation shareInvitation, long revision, ServerPath fileSpacePath, RevisionUpdateOption revisionUpdateOption)
        {
            Update(() => updater.UpdateShare(shareInvitation, revision, fileSpacePath, revisionUpdateOption));
        }

        /// <summary>
        /// Lists the names of the file space folder's direct child folders that exist on the server
        /// and have no mapping. The list is empty before the file space folder exists.
        /// </summary>
        public string[] GetAvailableForMappingFolders()
        {
            return Read(() => map.CurrentUserFileSpaceFolder == null
                ? new string[0]
                : map.CurrentUserFileSpaceFolder.Children
                    .OfType<IInternalFolder>()
                    .Where(folder => folder.ServerVersion.State == ItemVersionState.Exists && folder.Mapping == null)
                    .Select(folder => folder.ServerPath.Name)
                    .ToArray());
        }

        #endregion

        #region IItemProvider

        public ItemDto[] GetItemsForTasks(ItemState itemState)
        {
            return Read(() => itemProcessingManager.GetItemsToProcess(itemState).Select(ToDto).ToArray());
        }

        public ItemState[] GetStatesToProcess()
        {
            return Read(() => itemProcessingManager.GetStatesToProcess());
        }

        public FileDto[] GetFilesBeingTransferred()
        {
            // Only files are returned; OfType drops any folder in a transfer state.
            return Read(() => itemProcessingManager.GetItemsInTransferStates().OfType<IInternalFile>().Select(f => (FileDto)f.ConvertToDto()).ToArray());
        }

        /// <summary>
        /// ToDto(null) gives null and the cast lets null through, so a missing folder returns null
        /// rather than throwing.
        /// </summary>
        public FolderDto GetTopLevelFolder(TopLevelFoldersName topLevelFoldersName)
        {
            return Read(() => (FolderDto)ToDto(map.GetTopLevelFolder(topLevelFoldersName)));
        }

        public FolderDto GetCurrentUserFileSpace()
        {
            return Read(() => (FolderDto)ToDto(map.CurrentUserFileSpaceFolder));
        }

        public ItemDto FindMappedItem<TPath>(ItemKeyBase<TPath> itemKey) where TPath : Path
        {
            Guard.NotNull(itemKey, "itemKey");

            return Read(() => ToDto(map.FindMappedItem(itemKey)));
        }

        public ItemDto FindItemMappedLocally(LocalPath path)
        {
            return Read(() => ToDto(map.FindMappedItem(path)));
        }

        public ItemDto FindItem(Guid itemID)
        {
            return Read(() => ToDto(map.FindItem(itemID)));
        }

        public FolderDto FindLinkedFolder(ServerPath path)
        {
            return Read(() => (FolderDto)ToDto(map.FindLinkedFolder(path)));
        }

        public FolderDto[] GetLinkedFolders()
        {
            return Read(() => map.GetLinkedFolders().Select(f => (FolderDto)f.ConvertToDto()).ToArray());
        }

        /// <summary>
        /// Empty when the key finds no item or finds a non-folder. Otherwise it lists every file
        /// below the folder whose local version is protected, alone or together with the server
        /// version.
        /// </summary>
        public FileDto[] FindFilesWithProtectedLocalVersion(LocalItemKey folderKey)
        {
            Guard.NotNull(folderKey, "folderKey");

            return Read(() =>
            {
                var folder = map.FindMappedItem(folderKey) as IInternalFolder;
                return folder == null
                    ? new FileDto[0]
                    : folder.GetDescendants(TraversalDirection.Down)
                        .OfType<IInternalFile>()
                        .Where(file => file.VersionProtectedFromDeletion == VersionProtectedFromDeletion.Local || file.VersionProtectedFromDeletion == VersionProtectedFromDeletion.Both)
                        .Select(file => (FileDto)file.ConvertToDto())
                        .ToArray();
            });
        }

        public ItemDto[] GetItemsByEffectivePath(ServerPath effectiveServerPath)
        {
            return Read(() => map.GetItemsByEffectivePath(effectiveServerPath).Select(ToDto).ToArray());
        }

        public bool DoesItemMatch<TItem>(Guid itemID, IItemQuery<TItem> query) where TItem : class, IItem
        {
            return Read(() => map.GetItemIfMatches(itemID, query) != null);
        }

        /// <summary>
        /// TItem is only a type test; the item must also be in exactly the given state, or the
        /// result is false.
        /// </summary>
        public bool DoesItemMatch<TItem>(Guid itemID, ItemState itemState) where TItem : class, IItem
        {
            return Read(() => FindItemIfMatches<TItem>(itemID, itemState) != null);
        }

        public ItemDto GetItemIfMatches<TItem>(Guid itemID, ItemState itemState) where TItem : class, IItem
        {
            return Read(() => ToDto(FindItemIfMatches<TItem>(itemID, itemState)));
        }

        private IInternalItem FindItemIfMatches<TItem>(Guid itemID, ItemState itemState) where TItem : class, IItem
        {
            var item = map.FindItem(itemID);
            return item is TItem && item.State == itemState ? item : null;
        }

        public ItemDto[] FindItems(LocalPath localPath)
        {
            return Read(() => map.FindItems(localPath).Select(ToDto).ToArray());
        }

        public ItemDto[] FindItems(ServerPath serverPath, ServerPath fileSpacePath)
        {
            return Read(() => map.FindItems<IInternalItem>(serverPath, fileSpacePath).Select(ToDto).ToArray());
        }

        public ItemDto[] FindItems<T>(IItemQueryWithOptions<T> query) where T : class, IItem
        {
            return Read(() => map.FindItems(query).Select(ToDto).ToArray());
        }

        public FolderDto[] FindFileSpaces<T>(IItemQuery<T> query) where T : class, IFileSpace
        {
            return Read(() => map.FindFileSpaces(query).Select(f => (FolderDto)f.ConvertToDto()).ToArray());
        }

        /// <summary>
        /// Counts the matches without building DTOs.
        /// </summary>
        public int GetItemCount<T>(IItemQueryWithOptions<T> query) where T : class, IItem
        {
            return Read(() => map.FindItems(query).Count());
        }

        #endregion

        #region IMappingManager, IMappingProvider

        public void AddMapping(LocalPath localPath, ServerPath effectiveFolderPath)
        {
            Update(() => updater.ConvertMappingPathsAndAddMapping(localPath, effectiveFolderPath));
        }

        public void RemoveMapping(LocalPath localPath)
        {
            Update(() => updater.RemoveMapping(localPath));
        }

        public void MarkMappingForRemoval(LocalPath localPath)
        {
            // The two overloads locate the mapping by its local path or by its server path.
            Update(() => updater.MarkMappingForRemoval(localPath));
        }

        public void MarkMappingForRemoval(ServerPath serverPath)
        {
            Update(() => updater.MarkMappingForRemoval(serverPath));
        }

        public void MarkMappingAsPrepared(LocalPath localPath)
        {
            Update(() => updater.MarkMappingAsPrepared(localPath));
        }

        public MappingDto[] GetMappings()
        {
            return Read(() => map.GetMappings().Select(m => m.ConvertToDto()).ToArray());
        }

        public MappingDto[] GetPreparedMappings()
        {
            return Read(() => map.GetMappings().Where(m => m.MappingState == MappingState.Prepared).Select(m => m.ConvertToDto()).ToArray());
        }

        /// <summary>
        /// Picks the deepest mapping whose local path contains or equals the given path. With
        /// mappings /a and /a/b, the path /a/b/f.txt matches both, and /a/b wins with three
        /// segments against two. Returns null when no mapping matches.
        /// </summary>
        public MappingDto FindContainingMapping(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            return Read(() => map.GetMappings()
                .Where(m => localPath.IsDescendantOrEqual(m.LocalPath))
                .OrderByDescending(m => m.LocalPath.SegmentCount)
                .Select(m => m.ConvertToDto())
                .FirstOrDefault());
        }

        #endregion
    }
}
