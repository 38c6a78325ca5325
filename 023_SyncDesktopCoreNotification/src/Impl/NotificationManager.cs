/*
 * Turns item, share-invitation and removal events from the item manager into notification records
 * kept in a NotificationMap. It moves each record through a fixed state table of Pending, Ready,
 * BeingProcessed, Cancelled and Outdated, taking lockObject while reading or changing the map.
 * Each change to Ready, BeingProcessed, Cancelled or Outdated posts an args object to a
 * BlockingCollection, and FireNotificationsListChangedEventsTask drains it to raise
 * NotificationListChanged or ShareInvitationProcessRequestFailed. NotificationTask wakes when a
 * record becomes Ready and, no more often than a throttle interval, raises EventNotificationNeeded
 * for the first unshown Ready record. DoStart schedules both tasks, and DoStop ends both loops.
 */
namespace Sync.Desktop.Core.Notification.Impl
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Identities;
    using Sync.Common.Utils;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common.Services;
    using Sync.Desktop.Core.Common.Services.Impl;
    using Sync.Desktop.Core.Common.Time;
    using Sync.Desktop.Core.Common.Tasks;
    using Sync.Desktop.Core.Common.Tasks.Impl;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Contacts;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.Events;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Desktop.Core.Items.StateMachine;
    using Sync.Desktop.Core.Notification.Dto;
    using Sync.Desktop.Core.Notification.EventArgs;
    using Sync.Desktop.Core.Notification.NotificationEvents;
    using Sync.Desktop.Core.Storage;

    public partial class NotificationManager : Service, INotificationManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Caps GetNotificationEvents at the first 20 entries of the map's sorted ready list; with
        /// 25 ready records, only 20 DTOs are returned.
        /// </summary>
        private const int MaxNotificationListLength = 20;

        /// <summary>
        /// Shared with FireNotificationsListChangedEventsTask and cancelled in DoStop, so a blocked
        /// Take in that task returns and its loop can end.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private readonly IItemManager itemManager;

        /// <summary>
        /// Queue of listener events. Producers are state changes and invitation handling on calling
        /// threads; the only consumer is FireNotificationsListChangedEventsTask, so listeners are
        /// raised on that task's thread in the order the args were added.
        /// </summary>
        private readonly BlockingCollection<NotificationManagerEventArgs> notificationListChangedEventsBlockingCollection;

        private readonly IOrganizationManager organizationManager;

        private readonly ISharingManager sharingManager;

        /// <summary>
        /// Holds the live notifications, looked up by Id or by NotificationKey (server path plus
        /// event type). It is read and changed under lockObject.
        /// </summary>
        private readonly NotificationMap notificationMap = new NotificationMap();

        /// <summary>
        /// Guards notificationMap. Monitor locks are re-entrant, so ChangeNotificationState can
        /// lock again when it is called from a method that already holds the lock.
        /// </summary>
        private readonly object lockObject = new object();

        private readonly NotificationTask notificationTask;

        private readonly FireNotificationsListChangedEventsTask fireNotificationsListChangedEventsTask;

        /// <summary>
        /// Set whenever a record becomes Ready and again in DoStop. Because it is auto-reset,
        /// several Set calls made before NotificationTask waits wake it only once.
        /// </summary>
        private readonly AutoResetEvent processNotification = new AutoResetEvent(false);

        private readonly ITaskScheduler taskScheduler;

        private readonly IConfigurationManager configurationManager;

        /// <summary>
        /// Maps each current state to the states it may move to.
        /// CreateNotificationEventStateMachine fills it, and ChangeNotificationState checks it.
        /// </summary>
        private readonly Dictionary<NotificationEventState, HashSet<NotificationEventState>>
            notificationEventStateMachine = new Dictionary<NotificationEventState, HashSet<NotificationEventState>>();

        /// <summary>
        /// Wires the item manager handlers and the map's outdated event, creates both background
        /// tasks, and then fills the transition table; the tasks only start running in DoStart.
        /// </summary>
        public NotificationManager(
            ITaskScheduler taskScheduler,
            IItemManager itemManager,
            IOrganizationManager organizationManager,
            ISharingManager sharingManager,
            ITimeService timeService,
            IConfigurationManager configurationManager,
            INotificationSettingsProvider notificationSettingsProvider)
        {
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(organizationManager, "organizationManager");
            Guard.NotNull(sharingManager, "sharingManager");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(notificationSettingsProvider, "notificationSettingsProvider");

            this.itemManager = itemManager;
            this.organizationManager = organizationManager;
            this.sharingManager = sharingManager;
            this.taskScheduler = taskScheduler;
            this.configurationManager = configurationManager;

            this.notificationListChangedEventsBlockingCollection =
                new BlockingCollection<NotificationManagerEventArgs>();

            // The listener task receives the same queue and cancellation token that DoStop
            // completes and cancels.
            this.fireNotificationsListChangedEventsTask = new FireNotificationsListChangedEventsTask(
                Logger,
                this.notificationListChangedEventsBlockingCollection,
                this.cancellationTokenSource.Token);

            // These handlers run on whatever thread the item manager raises events on, and they
            // take lockObject, so they serialize with the public methods.
            itemManager.ItemChanged += this.ItemManagerOnItemChanged;
            itemManager.ItemRemoved += this.ItemManagerOnItemRemoved;
            itemManager.ShareInvitationChanged += this.ItemManagerOnShareInvitationChanged;
            itemManager.ShareInvitationRemoved += this.ItemManagerOnShareInvitationRemoved;

            // A record the map reports as outdated goes through the normal state change, so it is
            // removed from the map and listeners get a Regular change.
            this.notificationMap.NotificationOutdated += this.NotificationMapOnNotificationOutdated;

            // NotificationTask receives this instance, so it can read Status and call
            // GetNotificationsToShow, and it waits on the same AutoResetEvent that Ready
            // transitions set.
            this.notificationTask = new NotificationTask(
                Logger,
                organizationManager,
                timeService,
                this,
                this.processNotification,
                configurationManager,
                notificationSettingsProvider.NotificationBubbleAppearanceInterval);

            this.CreateNotificationEventStateMachine();
        }

        /// <summary>
        /// Subscriptions are forwarded to NotificationTask, so handlers are raised from inside that
        /// task's loop.
        /// </summary>
        public event EventHandler<NotificationEventArgs> EventNotificationNeeded
        {
            add
            {
                this.notificationTask.NotificationNeeded += value;
            }

            remove
            {
                this.notificationTask.NotificationNeeded -= value;
            }
        }

        /// <summary>
        /// Forwarded to the listener task; handlers run on its thread as queued args are taken.
        /// </summary>
        public event EventHandler<NotificationListChangedEventArgs> NotificationListChanged
        {
            add
            {
                this.fireNotificationsListChangedEventsTask.NotificationsListChangedEvent += value;
            }

            remove
            {
                this.fireNotificationsListChangedEventsTask.NotificationsListChangedEvent -= value;
            }
        }
        public event EventHandler<ShareInvitationProcessRequestFailedEventArgs> ShareInvitationProcessRequestFailed
        {
            add
            {
                this.fireNotificationsListChangedEventsTask.ShareInvitationProcessRequestFailed += value;
            }

            remove
            {
                this.fireNotificationsListChangedEventsTask.ShareInvitationProcessRequestFailed -= value;
            }
        }

        /// <summary>
        /// Accepts or ignores a share invitation by its notification Id. The record is found under
        /// the lock and marked BeingProcessed, then the sharing manager is called. If that call
        /// throws, a failure event is queued and the record goes back to Ready, which the table
        /// allows. An unknown Id returns silently, and a record of another type throws
        /// InvalidOperationException.
        /// </summary>
        public void ProcessSharingInvitationAction(Guid invitationId, ShareInvitationProcessAction action)
        {
            ShareInvitationNotification shareInvitationNotification;

            lock (this.lockObject)
            {
                NotificationEvent notificationEvent = this.notificationMap.FindById(invitationId);
                if (notificationEvent == null)
                {
                    return;
                }

                shareInvitationNotification = notificationEvent as ShareInvitationNotification;
                if (shareInvitationNotification == null)
                {
                    throw new InvalidOperationException("Attempt to process notification of wrong type.");
                }
            }

            // Called outside the lock; ChangeNotificationState takes the lock itself for the map
            // update. It throws if the record is Pending, Cancelled or Outdated, since only Ready
            // leads to BeingProcessed; a record that is already BeingProcessed is left as it is.
            this.ChangeNotificationState(shareInvitationNotification, NotificationEventState.BeingProcessed);

            try
            {
                if (action == ShareInvitationProcessAction.Accept)
                {
                    // Accepting links the invitation's server path under the server file space
                    // path of the Main top-level folder.
                    this.sharingManager.LinkSharedFolder(shareInvitationNotification.ServerPath, this.itemManager.GetTopLevelFolder(TopLevelFoldersName.Main).ServerFileSpacePath);
                }
                else
                {
                    this.sharingManager.IgnoreShare(shareInvitationNotification.ServerPath);
                }
            }
            catch (Exception exception)
            {
                // The failure reaches ShareInvitationProcessRequestFailed subscribers through the
                // queue, carrying a DTO of the invitation and the exception. On success the record
                // stays BeingProcessed in this method; a later invitation removal can still cancel
                // it, because BeingProcessed may move to Cancelled.
                this.notificationListChangedEventsBlockingCollection.Add(
                    new ShareInvitationProcessRequestFailedEventArgs(
                        shareInvitationNotification.ConvertToDto(this.organizationManager), exception));
                this.ChangeNotificationState(shareInvitationNotification, NotificationEventState.Ready);
            }
        }

        public NotificationDto[] GetNotificationEvents()
        {
            lock (this.lockObject)
            {
                // The DTOs are built while the lock is held, so the map cannot change during
                // enumeration.
                return
                    this.notificationMap.GetReadyNotificationsSorted()
                        .Take(MaxNotificationListLength)
                        .Select(ne => ne.ConvertToDto(this.organizationManager))
                        .ToArray();
            }
        }

        /// <summary>
        /// Only SharedFolderLinked records react here: they move to Outdated, which removes them
        /// from the map. Records of other types and unknown Ids are ignored.
        /// </summary>
        public void NotificationProcessed(Guid notificationEventId)
        {
            lock (this.lockObject)
            {
                NotificationEvent notificationEvent = this.notificationMap.FindById(notificationEventId);
                if (notificationEvent != null && notificationEvent.NotificationEventType == NotificationEventType.SharedFolderLinked)
                {
                    this.ChangeNotificationState(notificationEvent, NotificationEventState.Outdated);
                }
            }
        }

        protected override void DoStart()
        {
            base.DoStart();

            // Both tasks go into this service's default task group with zero delay; DoStop stops
            // them through the same group.
            this.taskScheduler.AddTask(
                this.notificationTask,
                this.DefaultTaskGroupID,
                TimeSpan.Zero,
                null,
                null);

            this.taskScheduler.AddTask(
                this.fireNotificationsListChangedEventsTask,
                this.DefaultTaskGroupID,
                TimeSpan.Zero,
                null,
                null);
        }

        /// <summary>
        /// Stop sequence. Completing the queue and cancelling the token end the listener loop's
        /// Take, and the task group is then stopped. Setting processNotification last wakes
        /// NotificationTask, which may be waiting with no timeout, so it can see the stopping
        /// status and leave its loop.
        /// </summary>
        protected override void DoStop()
        {
            base.DoStop();

            this.notificationListChangedEventsBlockingCollection.CompleteAdding();
            this.cancellationTokenSource.Cancel();

            this.taskScheduler.StopTasksByGroup(this.DefaultTaskGroupID);
            this.processNotification.Set();
        }

        /// <summary>
        /// Builds a Pending folder record with a new Id, dated by the server metadata creation
        /// date. The caller adds it to the map and decides whether it becomes Ready.
        /// </summary>
        private static FolderNotification CreateFolderNotificationEvent(
            ItemDto item,
            long revision,
            GuidIdentity modifierIdentity)
        {
            return new FolderNotification(
                Guid.NewGuid(),
                item.ServerVersionBase.Metadata.CreationDate,
                modifierIdentity,
                item.PathMapping.LocalPath,
                item.PathMapping.ServerPath,
                item.IsSyncEnabled,
                revision,
                NotificationEventState.Pending);
        }

        /// <summary>
        /// Builds a Pending file record with a new Id and the given event date; it serves both the
        /// Created and the Modified types.
        /// </summary>
        private static FileNotification CreateFileNotificationEvent(
            ItemDto item,
            long revision,
            FileNotificationType fileNotificationType,
            GuidIdentity modifierIdentity,
            DateTime eventDate)
        {
            return new FileNotification(
                Guid.NewGuid(),
                eventDate,
                modifierIdentity,
                item.PathMapping.LocalPath,
                item.PathMapping.ServerPath,
                fileNotificationType,
                item.IsSyncEnabled,
                revision,
                NotificationEventState.Pending);
        }

        /// <summary>
        /// Dated by the server file's last modified date. The cast of Metadata to FileMetadata
        /// requires the item to be a file.
        /// </summary>
        private static VersionConflictResolvedNotification CreateVersionConflictNotification(ItemDto item)
        {
            return new VersionConflictResolvedNotification(
                Guid.NewGuid(),
                ((FileMetadata)item.ServerVersionBase.Metadata).LastModifiedDate,
                item.PathMapping.LocalPath,
                item.PathMapping.ServerPath,
                item.IsSyncEnabled,
                NotificationEventState.Pending);
        }

        /// <summary>
        /// Copies the grantor and the permission level onto a Ready invitation record and reports
        /// whether either one changed. Records in any other state are left untouched and false is
        /// returned; for example, a BeingProcessed invitation keeps its old grantor.
        /// </summary>
        private static bool UpdateSharingNotification(ShareInvitationNotification invitationNotification, ShareInvitation shareInvitationDto)
        {
            if (invitationNotification.NotificationEventState != NotificationEventState.Ready)
            {
                return false;
            }

            bool wasUpdated = false;
            
            if (invitationNotification.UserIdentity != shareInvitationDto.GrantorIdentity)
            {
                invitationNotification.UserIdentity = shareInvitationDto.GrantorIdentity;
                wasUpdated = true;
            }

            if (invitationNotification.PermissionLevel != shareInvitationDto.PermissionLevel)
            {
                invitationNotification.PermissionLevel = shareInvitationDto.PermissionLevel;
                wasUpdated = true;
            }

            return wasUpdated;
        }

        /// <summary>
        /// True when the item has lost a local copy it had before, or is now deleted on the server
        /// after existing there (or with no earlier snapshot).
        /// </summary>
        private static bool MetadataStateChangedToDoesNotExist(ItemDto itemDto, ItemDto originalItemDto)
        {
            return itemDto != null && (ItemWasRemovedLocally(itemDto, originalItemDto) || ItemWasRemovedOnServer(itemDto, originalItemDto));
        }

        /// <summary>
        /// True when the item is deleted on the server now and there is either no original snapshot
        /// or the original existed on the server.
        /// </summary>
        private static bool ItemWasRemovedOnServer(ItemDto itemDto, ItemDto originalItemDto)
        {
            return itemDto.ServerVersionBase.State == ItemVersionState.Deleted && (originalItemDto == null || originalItemDto.ServerVersionBase.State == ItemVersionState.Exist);
        }

        /// <summary>
        /// Needs an original snapshot, so a missing original never counts as a local removal.
        /// </summary>
        private static bool ItemWasRemovedLocally(ItemDto itemDto, ItemDto originalItemDto)
        {
            return itemDto.LocalVersionBase.State != ItemVersionState.Exist && originalItemDto != null && originalItemDto.LocalVersionBase.State == ItemVersionState.Exist;
        }

        /// <summary>
        /// Mirror of ItemWasRemovedOnServer: true when the item exists on the server now and there
        /// is either no original or the original was deleted there.
        /// </summary>
        private static bool ItemCreatedOnServer(ItemDto item, ItemDto originalItem)
        {
            return item.ServerVersionBase.State == ItemVersionState.Exist && (originalItem == null || originalItem.ServerVersionBase.State == ItemVersionState.Deleted);
        }

        /// <summary>
        /// Overwrites the revision and the modifier identity from the server event; with no event
        /// properties, the record keeps its current values.
        /// </summary>
        private static void SetEvetDataForNotification(
            FolderNotification folderNotification, 
            ItemServerEventProperties itemServerEventProperties)
        {
            if (itemServerEventProperties != null)
            {
                folderNotification.Revision = itemServerEventProperties.Revision;
                folderNotification.UserIdentity = itemServerEventProperties.ModifierIdentity;
            }
        }

        /// <summary>
        /// Transition table. For example, Pending to Ready to BeingProcessed to Ready is legal,
        /// while Cancelled to Ready is not and throws. No state lists Pending as a target, so a
        /// record never returns to Pending, and Cancelled and Outdated only lead to each other.
        /// </summary>
        private void CreateNotificationEventStateMachine()
        {
            this.notificationEventStateMachine.Add(NotificationEventState.Pending, 
                new HashSet<NotificationEventState> { NotificationEventState.Ready, NotificationEventState.Cancelled, NotificationEventState.Outdated });
            this.notificationEventStateMachine.Add(NotificationEventState.Ready, 
                new HashSet<NotificationEventState> { NotificationEventState.BeingProcessed, NotificationEventState.Cancelled, NotificationEventState.Outdated });
            this.notificationEventStateMachine.Add(NotificationEventState.BeingProcessed, 
                new HashSet<NotificationEventState> { NotificationEventState.Ready, NotificationEventState.Cancelled, NotificationEventState.Outdated });
            this.notificationEventStateMachine.Add(NotificationEventState.Cancelled, 
                new HashSet<NotificationEventState> { NotificationEventState.Outdated });
            this.notificationEventStateMachine.Add(NotificationEventState.Outdated, 
                new HashSet<NotificationEventState> { NotificationEventState.Cancelled });
        }

        private void ItemManagerOnShareInvitationRemoved(object sender, ShareInvitationRemovedEventArgs shareInvitationRemovedEventArgs)
        {
            this.ProcessDeletedShareInvitation(shareInvitationRemovedEventArgs.TargetPath);
        }

        private void NotificationMapOnNotificationOutdated(object sender, NotificationOutdatedEventArgs notificationOutdatedEventArgs)
        {
            this.ChangeNotificationState(notificationOutdatedEventArgs.NotificationEvent, NotificationEventState.Outdated);
        }

        /// <summary>
        /// Cancels the invitation record keyed by the target path, if there is one. The cancelled
        /// record is removed from the map, and listeners get a Regular change.
        /// </summary>
        private void ProcessDeletedShareInvitation(ServerPath targetPath)
        {
            var notificationKey = new NotificationKey(targetPath, NotificationEventType.InvitationToSharedFolder);
            var notification = this.notificationMap.FindByKey(notificationKey);
            if (notification != null)
            {
                this.ChangeNotificationState(notification, NotificationEventState.Cancelled);
            }
        }

        private void ItemManagerOnShareInvitationChanged(
            object sender,
            ShareInvitationChangedEventArgs shareInvitationChangedEventArgs)
        {
            // Exceptions, including disallowed state transitions, are logged here and are not
            // rethrown to the item manager.
            try
            {
                this.ProcessShareInvitationChanged(shareInvitationChangedEventArgs.ShareInvitation);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to process ShareInvitation changed event");
            }
        }

        /// <summary>
        /// If a record exists, it is updated, then cancelled when the grantee has been notified;
        /// otherwise listeners get a ShareInvitation change when something was updated. If no
        /// record exists and the grantee has not been notified, a new one is created Pending, added
        /// to the map and moved straight to Ready.
        /// </summary>
        private void ProcessShareInvitationChanged(ShareInvitation shareInvitation)
        {
            lock (this.lockObject)
            {
                var notificationKey = new NotificationKey(shareInvitation.TargetPath, NotificationEventType.InvitationToSharedFolder);
                var shareInvitationNotification = this.notificationMap.FindByKey(notificationKey) as ShareInvitationNotification;

                if (shareInvitationNotification != null)
                {
                    bool wasUpdated = UpdateSharingNotification(shareInvitationNotification, shareInvitation);

                    if (shareInvitation.IsGranteeNotified)
                    {
                        this.ChangeNotificationState(
                            shareInvitationNotification, NotificationEventState.Cancelled);
                    }
                    else if (wasUpdated)
                    {
                        this.notificationListChangedEventsBlockingCollection.Add(
                            new NotificationListChangedEventArgs(NotificationListChangeType.ShareInvitation));
                    }
                }
                else if (!shareInvitation.IsGranteeNotified)
                {
                    var newNotification = new ShareInvitationNotification(
                        Guid.NewGuid(),
                        shareInvitation.Date,
                        shareInvitation.GrantorIdentity,
                        shareInvitation.PermissionLevel,
                        shareInvitation.TargetPath,
                        shareInvitation.Revision,
                        NotificationEventState.Pending);
                    this.notificationMap.AddNotification(newNotification);
                    this.ChangeNotificationState(newNotification, NotificationEventState.Ready);
                }
            }
        }

        private void ItemManagerOnItemChanged(
            object sender, 
            ItemChangedEventArgs itemChangedEventArgs)
        {
            try
            {
                // Without server event properties the item is processed once with null; otherwise
                // it is processed once per entry, so a change carrying three server events is
                // processed three times, in order.
                if (itemChangedEventArgs.ItemServerEventProperties == null)
                {
                    this.ProcessItem(itemChangedEventArgs.Item, null);
                }
                else
                {
                    foreach (var itemServerEventProperty in itemChangedEventArgs.ItemServerEventProperties)
                    {
                        this.ProcessItem(itemChangedEventArgs.Item, itemServerEventProperty);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Could not process item changed event in NotificationManager");
            }
        }

        private void ItemManagerOnItemRemoved(
            object sender,
            ItemRemovedEventArgs itemRemovedEventArgs)
        {
            try
            {
                // Removals are processed like changes that carry no server event properties.
                this.ProcessItem(itemRemovedEventArgs.ItemDto, null);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Could not process item removed event in NotificationManager");
            }
        }

        /// <summary>
        /// Dispatches while holding the lock. Items without a local path are skipped, folders with
        /// a LinkPath go to ProcessLinkedFolder, other folders go to ProcessFolder, and everything
        /// else goes to ProcessFile.
        /// </summary>
        private void ProcessItem(ItemDto item, ItemServerEventProperties itemServerEventProperties)
        {
            lock (this.lockObject)
            {
                if (item.PathMapping.LocalPath == null)
                {
                    return;
                }

                var folder = item as FolderDto;
                if (folder != null)
                {
                    if (folder.LinkPath != null)
                    {
                        this.ProcessLinkedFolder(folder, itemServerEventProperties);
                    }
                    else
                    {
                        this.ProcessFolder(folder, itemServerEventProperties);
                    }
                }
                else
                {
                    this.ProcessFile(item, itemServerEventProperties);
                }
            }
        }

        /// <summary>
        /// Tracks up to three records per file server path: FileCreated, FileModified and
        /// VersionConflictResolved. Branch order matters. Unfollowed or server-deleted files cancel
        /// all three and stop. Otherwise, sync being switched off and the
        /// PreviewDownloadedAndSynced state make existing records Ready, a version conflict adds
        /// its own record, and any other state may create or refresh a created or modified record.
        /// </summary>
        private void ProcessFile(ItemDto item, ItemServerEventProperties itemServerEventProperties)
        {
            // All three values are null when the change came without server event properties.
            var originalItemDto = itemServerEventProperties?.OriginalItemDto;
            long? revision = itemServerEventProperties?.Revision;
            var modifierIdentity = itemServerEventProperties?.ModifierIdentity;

            var fileCreatedNotificationKey = new NotificationKey(item.PathMapping.ServerPath, NotificationEventType.FileCreated);
            var fileModifiedNotificationKey = new NotificationKey(item.PathMapping.ServerPath, NotificationEventType.FileModified);
            var versionConflictNotificationKey = new NotificationKey(item.PathMapping.ServerPath, NotificationEventType.VersionConflictResolved);

            // These are direct casts. A null lookup stays null, but a record whose type does not
            // derive from RevisionedItemNotification throws InvalidCastException, which the event
            // handler catches and logs.
            var fileCreatedNotification = (RevisionedItemNotification)this.notificationMap.FindByKey(fileCreatedNotificationKey);
            var fileModifiedNotification = (RevisionedItemNotification)this.notificationMap.FindByKey(fileModifiedNotificationKey);
            var versionConflictNotification = this.notificationMap.FindByKey(versionConflictNotificationKey);
            
            if (!item.IsFollowed)
            {
                this.ChangeNotificationState(
                    NotificationEventState.Cancelled, fileCreatedNotification, fileModifiedNotification, versionConflictNotification);
                return;
            }

            if (item.ServerVersionBase.State == ItemVersionState.Deleted)
            {
                this.ChangeNotificationState(
                    NotificationEventState.Cancelled, fileCreatedNotification, fileModifiedNotification, versionConflictNotification);

                // This Regular change is queued even when no record existed for the file.
                this.notificationListChangedEventsBlockingCollection.Add(
                    new NotificationListChangedEventArgs(NotificationListChangeType.Regular));
                return;
            }
            else if (originalItemDto != null
                && originalItemDto.IsSyncEnabled && !item.IsSyncEnabled)
            {
                this.ChangeNotificationState(
                    NotificationEventState.Ready, fileCreatedNotification, fileModifiedNotification, versionConflictNotification);
            }

            if (item.State == ItemState.PreviewDownloadedAndSynced)
            {
                // Null entries are allowed; the params overload skips them.
                this.ChangeNotificationState(
                    NotificationEventState.Ready, fileCreatedNotification, fileModifiedNotification, versionConflictNotification);
            }
            else if (item.State == ItemState.VersionConflict)
            {
                // A new conflict record is left Pending in this branch.
                if (versionConflictNotification == null)
                {
                    Logger.Debug("Creating version conflict notification {0}", item);
                    var newNotification = CreateVersionConflictNotification(item);
                    this.notificationMap.AddNotification(newNotification);
                }
            }
            else
            {
                // True only when the file has neither a created nor a modified record and the
                // snapshot is either missing or did not exist on the server.
                bool creationEventBasedOnNonDeletedFile =
                        fileCreatedNotification == null
                        && fileModifiedNotification == null
                        && (originalItemDto == null || originalItemDto.ServerVersionBase.State != ItemVersionState.Exist);

                // Compares the content hashes in the server metadata. It needs a snapshot, so it
                // is false when no server event properties came with the change.
                bool fileWasChangedOnServer = originalItemDto != null
                                              && ((FileMetadata)item.ServerVersionBase.Metadata).Hash != ((FileMetadata)originalItemDto.ServerVersionBase.Metadata).Hash;

                // True only for events from another client (or with no ClientId) that carry an
                // EventDateTime. This makes the revision.Value and EventDateTime.Value reads below
                // non-null, because Revision is a plain long whenever properties exist.
                bool notificationCanBeUpdated = this.NotificationCanBeUpdated(itemServerEventProperties, true);
                if (creationEventBasedOnNonDeletedFile && notificationCanBeUpdated)
                {
                    var fileCreatedEvent = CreateFileNotificationEvent(item, revision.Value, FileNotificationType.Created, modifierIdentity, itemServerEventProperties.EventDateTime.Value);
                    this.notificationMap.AddNotification(fileCreatedEvent);
                    // Created records for files that sync or are ignored stay Pending; the
                    // PreviewDownloadedAndSynced branch can make them Ready on a later change.
                    if (!item.IsSyncEnabled && !item.IsIgnored)
                    {
                        this.ChangeNotificationState(fileCreatedEvent, NotificationEventState.Ready);
                    }
                }
                else if (fileWasChangedOnServer)
                {
                    // An existing modified record is refreshed instead of duplicated. This refresh
                    // does not depend on NotificationCanBeUpdated, so it also runs for changes
                    // stamped with this client's own ID.
                    if (fileModifiedNotification != null)
                    {

                        if (modifierIdentity != null)
                        {
                            fileModifiedNotification.UserIdentity = modifierIdentity;
                        }

                        if (revision != null)
                        {
                            fileModifiedNotification.Revision = revision.Value;
                        }

                        // The date follows the server file's last modified date, not the event
                        // date.
                        fileModifiedNotification.DateTime = ((FileMetadata) item.ServerVersionBase.Metadata).LastModifiedDate;

                        if (!item.IsSyncEnabled && !item.IsIgnored)
                        {
                            this.ChangeNotificationState(fileModifiedNotification, NotificationEventState.Ready);
                        }
                    }
                    else if (notificationCanBeUpdated)
                    {
                        // Like created records, a new modified record requires a dated event from
                        // another client.
                        var modificationNotificationEvent = CreateFileNotificationEvent(item, revision.Value, FileNotificationType.Modified, modifierIdentity, itemServerEventProperties.EventDateTime.Value);
                        this.notificationMap.AddNotification(modificationNotificationEvent);

                        if (!item.IsSyncEnabled && !item.IsIgnored)
                        {
                            this.ChangeNotificationState(modificationNotificationEvent, NotificationEventState.Ready);
                        }
                    }
                }
            }            
        }

        private void ProcessFolder(ItemDto item, ItemServerEventProperties itemServerEventProperties)
        {
            // Looks up the FolderCreated record for the folder's server path, then splits into
            // first-time handling and update handling.
            var notificationKey = new NotificationKey(item.PathMapping.ServerPath, NotificationEventType.FolderCreated);
            
            var folderNotification = this.notificationMap.FindByKey(notificationKey) as FolderNotification;

            if (folderNotification == null)
            {
                this.ProcessFolderWithNoEvent(item, itemServerEventProperties);
            }
            else
            {
                this.ProcessFolderWithExistingEvent(folderNotification, item, itemServerEventProperties);
            }
        }

        /// <summary>
        /// Creates a SharedFolderLinked record at most once per server path. It does so only for
        /// server events in which the folder newly exists on the server, and makes the record Ready
        /// at once; NotificationProcessed later moves it to Outdated.
        /// </summary>
        private void ProcessLinkedFolder(FolderDto folder, ItemServerEventProperties itemServerEventProperties)
        {
            var notificationKey = new NotificationKey(folder.PathMapping.ServerPath, NotificationEventType.SharedFolderLinked);
            if (itemServerEventProperties == null || this.notificationMap.FindByKey(notificationKey) != null
                || !ItemCreatedOnServer(folder, itemServerEventProperties.OriginalItemDto))
            {
                return;
            }

            // Without an event date, the current UTC time is used. The user identity comes from
            // the server path's Identity, cast to GuidIdentity.
            var newNotification = new ShareAcceptedNotification(
                Guid.NewGuid(),
                itemServerEventProperties.EventDateTime ?? DateTime.UtcNow,
                (GuidIdentity)folder.PathMapping.ServerPath.Identity,
                folder.PermissionLevel,
                folder.PathMapping.ServerPath,
                folder.PathMapping.LocalPath,
                itemServerEventProperties.Revision);
            this.notificationMap.AddNotification(newNotification);
            this.ChangeNotificationState(newNotification, NotificationEventState.Ready);
        }

        /// <summary>
        /// Requires a dated event from another client and a followed folder without the followed
        /// tag. A folder that does not sync gets a record that is made Ready at once. A syncing
        /// folder gets one only when it is newly created on the server, and that record stays
        /// Pending until PreviewDownloadedAndSynced.
        /// </summary>
        private void ProcessFolderWithNoEvent(ItemDto item, ItemServerEventProperties itemServerEventProperties)
        {
            if (!this.NotificationCanBeUpdated(itemServerEventProperties, true))
            {
                return;
            }

            if (!item.IsFollowed || item.HasIsFollowedTag)
            {
                return;
            }

            if (!item.IsSyncEnabled)
            {
                var newNotificationEvent = CreateFolderNotificationEvent(item, itemServerEventProperties.Revision, itemServerEventProperties.ModifierIdentity);
                this.notificationMap.AddNotification(newNotificationEvent);
                this.ChangeNotificationState(newNotificationEvent, NotificationEventState.Ready);
            }
            else if (ItemCreatedOnServer(item, itemServerEventProperties.OriginalItemDto))
            {
                var createdFolderEvent = CreateFolderNotificationEvent(item, itemServerEventProperties.Revision, itemServerEventProperties.ModifierIdentity);
                this.notificationMap.AddNotification(createdFolderEvent);
            }
        }

        /// <summary>
        /// Cancels the record if the folder is no longer followed, or if it was removed while the
        /// record is Pending or Ready. Otherwise it refreshes the revision and modifier, replaces
        /// the record when the sync flag has changed, and marks the record Ready on
        /// PreviewDownloadedAndSynced.
        /// </summary>
        private void ProcessFolderWithExistingEvent(FolderNotification folderNotification, ItemDto item, ItemServerEventProperties itemServerEventProperties)
        {
            Guard.NotNull(folderNotification, "folderNotification");

            if (!item.IsFollowed || item.HasIsFollowedTag)
            {
                this.ChangeNotificationState(folderNotification, NotificationEventState.Cancelled);
                return;
            }

            var originalItemDto = itemServerEventProperties?.OriginalItemDto;

            if (MetadataStateChangedToDoesNotExist(item, originalItemDto)
                && folderNotification.NotificationEventState.IsOneOf(NotificationEventState.Pending, NotificationEventState.Ready))
            {
                this.ChangeNotificationState(folderNotification, NotificationEventState.Cancelled);
                return;
            }

            SetEvetDataForNotification(folderNotification, itemServerEventProperties);

            // A changed sync flag is handled by replacing the record with one that has a new Id
            // but the same revision and user identity. Ready carries over, and any other state
            // starts again as Pending. The old record is removed directly, so no listener event is
            // queued for it.
            if (folderNotification.IsSyncEnabled != item.IsSyncEnabled)
            {
                this.notificationMap.RemoveNotification(folderNotification.Id);
                var newFolderNotification = CreateFolderNotificationEvent(item, folderNotification.Revision, folderNotification.UserIdentity);
                this.notificationMap.AddNotification(newFolderNotification);
                if (folderNotification.NotificationEventState == NotificationEventState.Ready)
                {
                    this.ChangeNotificationState(newFolderNotification, NotificationEventState.Ready);
                }

                folderNotification = newFolderNotification;
            }

            // If the replacement already became Ready above, this call returns early because the
            // state is unchanged.
            if (item.State == ItemState.PreviewDownloadedAndSynced)
            {
                this.ChangeNotificationState(folderNotification, NotificationEventState.Ready);
            }
        }

        /// <summary>
        /// True when there are server event properties that either have no ClientId or have one
        /// other than this client's configured ClientID; with dateRequired, the event must also
        /// have an EventDateTime. For example, an event stamped with this client's own ID returns
        /// false, so such events create no notifications.
        /// </summary>
        private bool NotificationCanBeUpdated(ItemServerEventProperties itemServerEventProperties, bool dateRequired)
        {
            if (itemServerEventProperties != null && (itemServerEventProperties.ClientId == null
                || this.configurationManager.CurrentConfiguration.Client.ClientID != itemServerEventProperties.ClientId.Value))
            {
                if (dateRequired)
                {
                    return itemServerEventProperties.EventDateTime != null;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies one target state to several records and skips nulls. A disallowed transition on
        /// one record throws and leaves the later records unchanged.
        /// </summary>
        private void ChangeNotificationState(NotificationEventState state, params NotificationEvent[] notifications)
        {
            if (notifications == null || notifications.Length == 0)
            {
                return;
            }

            foreach (var notificationEvent in notifications.Where(notificationEvent => notificationEvent != null))
            {
                this.ChangeNotificationState(notificationEvent, state);
            }
        }

        /// <summary>
        /// Single path for state changes. An unchanged state does nothing, and a transition missing
        /// from the table throws. Otherwise the map is updated under the lock and a listener event
        /// is queued.
        /// </summary>
        private void ChangeNotificationState(NotificationEvent notification, NotificationEventState state)
        {
            if (notification.NotificationEventState == state)
            {
                return;
            }

            var itemNotification = notification as ItemNotification;
            if (itemNotification != null)
            {
                Logger.Debug(
                    "Change notification state of {0} of type {1} from {2} to {3}",
                    itemNotification.ServerPath,
                    notification.NotificationEventType,
                    notification.NotificationEventState,
                    state);
            }

            if (!this.notificationEventStateMachine[notification.NotificationEventState].Contains(state))
            {
                throw new Exception("Transition is not allowed");
            }

            switch (state)
            {
                case NotificationEventState.Pending:
                    break;
                // Becoming Ready also wakes NotificationTask, so it can decide whether to show a
                // bubble.
                case NotificationEventState.Ready:
                    lock (this.lockObject)
                    {
                        this.notificationMap.UpdateNotificationState(notification, state);
                    }

                    this.notificationListChangedEventsBlockingCollection.Add(
                        new NotificationListChangedEventArgs(NotificationListChangeType.Regular));

                    this.processNotification.Set();
                    break;
                // Invitation records report a ShareInvitation change type; all other types report
                // Regular.
                case NotificationEventState.BeingProcessed:
                    lock (this.lockObject)
                    {
                        this.notificationMap.UpdateNotificationState(notification, state);
                    }

                    this.notificationListChangedEventsBlockingCollection.Add(
                        new NotificationListChangedEventArgs(notification.NotificationEventType == NotificationEventType.InvitationToSharedFolder
                            ? NotificationListChangeType.ShareInvitation : NotificationListChangeType.Regular));
                    break;
                // Both end states remove the record from the map instead of storing the new state.
                case NotificationEventState.Cancelled:
                case NotificationEventState.Outdated:
                    lock (this.lockObject)
                    {
                        this.notificationMap.RemoveNotification(notification.Id);
                    }

                    this.notificationListChangedEventsBlockingCollection.Add(
                        new NotificationListChangedEventArgs(NotificationListChangeType.Regular));
                    break;
            }
        }

        /// <summary>
        /// Takes up to count Ready records not yet flagged IsShown, in the map's sorted order, and
        /// then calls MarkNotificationsAsShown. Both steps run under one lock, so no record can
        /// become Ready between them.
        /// </summary>
        private NotificationEvent[] GetNotificationsToShow(int count)
        {
            NotificationEvent[] result;
            lock (this.lockObject)
            {
                result =
                this.notificationMap.GetReadyNotificationsSorted()
                    .Where(ne => ne.NotificationEventState == NotificationEventState.Ready && !ne.IsShown)
                    .Take(count)
                    .ToArray();

                this.notificationMap.MarkNotificationsAsShown();
            }

            return result;
        }

        /// <summary>
        /// Background loop that throttles bubbles. It sleeps until a Ready signal, cancellation or
        /// the end of the remaining throttle time, then shows at most one record and reports
        /// whether a second one was waiting.
        /// </summary>
        private class NotificationTask : Task
        {
            private readonly IOrganizationManager organizationManager;

            private readonly ITimeService timeService;

            private readonly NotificationManager notificationManager;

            private readonly AutoResetEvent processNotificationsEvent;

            private readonly IConfigurationManager configurationManager;

            /// <summary>
            /// Minimum gap between bubbles; 15 minutes unless an interval is configured.
            /// </summary>
            private readonly TimeSpan minFirePeriod;

            /// <summary>
            /// Gap before the first bubble, measured from the start of DoWork; 5 minutes unless
            /// configured, in which case both gaps are equal.
            /// </summary>
            private readonly TimeSpan firstFirePeriod;

            /// <summary>
            /// Time from ITimeService of the last shown bubble, or of the loop start, used to
            /// compute elapsed time.
            /// </summary>
            private TimeSpan lastNotificationTime;

            public NotificationTask(
                Logger logger, 
                IOrganizationManager organizationManager, 
                ITimeService timeService, 
                NotificationManager notificationManager, 
                AutoResetEvent processNotificationsEvent, 
                IConfigurationManager configurationManager,
                TimeSpan? bubbleAppearanceInterval)
                : base(logger)
            {
                Guard.NotNull(organizationManager, "organizationManager");
                Guard.NotNull(timeService, "timeService");
                Guard.NotNull(notificationManager, "notificationManager");
                Guard.NotNull(processNotificationsEvent, "processNotificationsEvent");
                Guard.NotNull(configurationManager, "configurationManager");

                this.organizationManager = organizationManager;
                this.timeService = timeService;
                this.notificationManager = notificationManager;
                this.processNotificationsEvent = processNotificationsEvent;
                this.configurationManager = configurationManager;
                this.minFirePeriod = bubbleAppearanceInterval ?? TimeSpan.FromMinutes(15);
                this.firstFirePeriod = bubbleAppearanceInterval ?? TimeSpan.FromMinutes(5);
            }

            public event EventHandler<NotificationEventArgs> NotificationNeeded;

            protected override void DoWork()
            {
                this.lastNotificationTime = this.timeService.GetCurrentTime();

                // Null means wait with no timeout until signalled or cancelled.
                TimeSpan? waitPeriod = null;
                bool isFirstNotification = true;
                while (!this.notificationManager.Status.IsOneOf(ServiceStatus.Stopping, ServiceStatus.Stopped))
                {
                    if (waitPeriod != null)
                    {
                        WaitHandle.WaitAny(new WaitHandle[] { this.CancellationToken.WaitHandle, this.processNotificationsEvent }, waitPeriod.Value);
                    }
                    else
                    {
                        WaitHandle.WaitAny(new WaitHandle[] { this.CancellationToken.WaitHandle, this.processNotificationsEvent });
                    }

                    if (!this.notificationManager.Status.IsOneOf(ServiceStatus.Stopping, ServiceStatus.Stopped))
                    {
                        TimeSpan currentTime = this.timeService.GetCurrentTime();
                        var timeSpan = currentTime - this.lastNotificationTime;
                        // && binds tighter than ||. With the defaults, 6 minutes after start, 6 >
                        // 15 fails but the first-bubble check 6 > 5 passes, so a bubble may fire.
                        if (timeSpan > this.minFirePeriod || isFirstNotification && timeSpan > this.firstFirePeriod)
                        {
                            // Cleared even when nothing is shown, so from then on only the longer
                            // gap applies.
                            isFirstNotification = false;
                            // Two records are fetched only to learn whether more than one is
                            // waiting; only the first one becomes the bubble.
                            var notificationsToShow = this.notificationManager.GetNotificationsToShow(2);

                            if (notificationsToShow.Length > 0)
                            {
                                // With notifications disabled nothing is raised, but
                                // lastNotificationTime still advances, and the fetched records
                                // have already been taken.
                                if (this.configurationManager.CurrentConfiguration.Client.AreNotificationsEnabled)
                                {
                                    this.RaiseEvent(
                                        this.NotificationNeeded, 
                                        new NotificationEventArgs(
                                            notificationsToShow[0].ConvertToDto(this.organizationManager),
                                            notificationsToShow.Length == 2));
                                }

                                this.lastNotificationTime = currentTime;
                            }

                            // After a check that fires, the next wait has no timeout, and a later
                            // Ready signal starts the check again.
                            waitPeriod = null;
                        }
                        else
                        {
                            // Sleeps only for the remaining gap. For example, 3 minutes after
                            // start and before the first bubble, it waits 5 − 3 = 2 minutes;
                            // later, 10 minutes after the last bubble, it waits 15 − 10 = 5
                            // minutes.
                            waitPeriod = isFirstNotification ? this.firstFirePeriod - timeSpan : this.minFirePeriod - timeSpan;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single consumer of the listener queue: it blocks on Take and raises the event that
        /// matches each item's type.
        /// </summary>
        private class FireNotificationsListChangedEventsTask : Task
        {
            private readonly BlockingCollection<NotificationManagerEventArgs> resultBlockingCollection;

            public FireNotificationsListChangedEventsTask(
                Logger logger,
                BlockingCollection<NotificationManagerEventArgs> resultBlockingCollection, 
                CancellationToken externalCancellationToken)
                : base(logger, externalCancellationToken)
            {
                Guard.NotNull(resultBlockingCollection, "resultBlockingCollection");
                this.resultBlockingCollection = resultBlockingCollection;
            }

            public event EventHandler<NotificationListChangedEventArgs> NotificationsListChangedEvent;
            public event EventHandler<ShareInvitationProcessRequestFailedEventArgs>
                ShareInvitationProcessRequestFailed;

            protected override void DoWork()
            {
                // Ends once the queue is completed and empty, or when cancellation is requested.
                while (!this.resultBlockingCollection.IsCompleted && !this.IsCancellationRequested)
                {
                    try
                    {
                        // Take throws OperationCanceledException when the token is cancelled and
                        // InvalidOperationException once the queue is completed and empty. Those,
                        // and ObjectDisposedException, are swallowed, and the loop condition
                        // decides whether to stop.
                        Switch.OnType((object)this.resultBlockingCollection.Take(this.CancellationToken))
                        .Case<NotificationListChangedEventArgs>(notificationListChanged =>
                        {
                            this.RaiseEvent(this.NotificationsListChangedEvent, notificationListChanged);
                        })
                        .Case<ShareInvitationProcessRequestFailedEventArgs>(shareInvitationFailed =>
                        {
                            this.RaiseEvent(this.ShareInvitationProcessRequestFailed, shareInvitationFailed);
                        });
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception exception)
                    {
                        // Any other exception is logged, and the loop keeps taking items.
                        this.Logger.Error(exception, "Error occurred while dequeuing notificationEventEventArgs");
                    }
                }
            }
        }
    }
}
