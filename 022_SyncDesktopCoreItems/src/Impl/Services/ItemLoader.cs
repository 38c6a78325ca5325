/*
 * Rebuilds the in-memory item map from the repository and then restores state that needs the whole
 * tree to be present. LoadItems creates each stored item through the factory, works out its local
 * path again from the containing mapping, and collects items that have a pending move. It then
 * attaches permissions and resolves the initial state of every item below the current user's file
 * space folder. Only after that does it link pending move sources to their targets.
 * LoadInvitations is a separate pass that hands the stored share invitations to the invitation
 * manager and raises ShareInvitationLoaded once for each invitation.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common.Diagnostics;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.Extensions;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Desktop.Core.Items.Impl.Services.Repository;
    using Sync.Desktop.Core.Items.StateMachine;

    internal class ItemLoader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IItemRepository repository;
        /// <summary>
        /// Shared item index. LoadItem updates it, and the permission, state and pending-move steps
        /// later look items up in it.
        /// </summary>
        private readonly ItemMap map;
        private readonly ItemFactory itemFactory;
        private readonly NameConflictManager nameConflictManager;
        private readonly IFileSystemEntryFilter fileSystemEntryFilter;
        private readonly ISyncScheduleProvider syncScheduleProvider;
        private readonly ItemStateMachineManager itemStateMachineManager;
        private readonly ShareInvitationManager shareInvitationManager;

        public ItemLoader(
            IItemRepository repository,
            ItemMap map,
            ItemFactory itemFactory,
            NameConflictManager nameConflictManager,
            IFileSystemEntryFilter fileSystemEntryFilter,
            ISyncScheduleProvider syncScheduleProvider,
            ItemStateMachineManager itemStateMachineManager,
            ShareInvitationManager shareInvitationManager)
        {
            Guard.NotNull(repository, nameof(repository));
            Guard.NotNull(map, nameof(map));
            Guard.NotNull(itemFactory, nameof(itemFactory));
            Guard.NotNull(itemStateMachineManager, nameof(itemStateMachineManager));
            Guard.NotNull(shareInvitationManager, nameof(shareInvitationManager));

            this.repository = repository;
            this.map = map;
            this.itemFactory = itemFactory;
            this.nameConflictManager = nameConflictManager;
            this.fileSystemEntryFilter = fileSystemEntryFilter;
            this.syncScheduleProvider = syncScheduleProvider;
            this.itemStateMachineManager = itemStateMachineManager;
            this.shareInvitationManager = shareInvitationManager;
        }

        /// <summary>
        /// Raised by LoadInvitations once per stored invitation, after the manager has already
        /// received the full list.
        /// </summary>
        public event EventHandler<Events.ShareInvitationChangedEventArgs> ShareInvitationLoaded;

        public void LoadItems()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Loading items from repository.");
            }

            using (var timer = new TimeMeasurement())
            {
                // Moves are only collected during this loop, because a move target may not be
                // created until later in the same loop.
                var pendingMoves = new List<ItemDto>();

                foreach (var itemDto in this.repository.GetItemsOrderedByLevel())
                {
                    this.LoadItem(itemDto);

                    if (itemDto.PendingMoveToItemID.HasValue)
                    {
                        pendingMoves.Add(itemDto);
                    }
                }

                // Runs after every item exists. LoadPermission throws ItemException for a
                // permission whose item is not in the map, and that aborts the rest of LoadItems.
                this.repository.GetPermissions().ForEach(this.LoadPermission);

                Logger.Debug("Loaded items from db in {0} ms.", timer.ElapsedMilliseconds);

                // Initial Item State Resolving
                if (this.map.CurrentUserFileSpaceFolder != null)
                {
                    // Without a current user file space folder, no initial state is resolved, but
                    // pending moves are still restored below.
                    this.map.CurrentUserFileSpaceFolder.CompleteInitialize();
                    this.map.CurrentUserFileSpaceFolder.GetItemWithDescendants(TraversalDirection.Down)
                        .ForEach(
                            item =>
                            {
                                // For each item reached downward, dirty flags are cleared, the
                                // state is computed once, and the flag that LoadItem may have set
                                // through MarkForRecalculation is reset. The load therefore leaves
                                // no item queued for another recalculation.
                                item.ResetDirty();
                                this.itemStateMachineManager.RecalculateItemState(item);
                                item.ShouldRecalculateState = false;
                            });
                }

                // RestorePendingMove recalculates the state of both ends again once they are
                // linked, so this has to follow the pass above.
                pendingMoves.ForEach(this.RestorePendingMove);

                // The same timer is still running, so this figure includes the load time logged
                // earlier.
                Logger.Debug("Loaded & processed items in {0} ms.", timer.ElapsedMilliseconds);
            }
        }

        public void LoadInvitations()
        {
            // Materialized once, so the manager and the event loop see the same invitations and
            // the repository is queried a single time.
            var invitations = this.repository.GetShareInvitations().ToList();
            this.shareInvitationManager.InitializeWithLoadedInvitations(invitations);
            foreach (var invitation in invitations)
            {
                this.RaiseEvent(this.ShareInvitationLoaded, new Events.ShareInvitationChangedEventArgs(invitation));
            }
        }

        /// <summary>
        /// A source or target that is missing from the map is only logged and skipped, leaving both
        /// items unlinked.
        /// </summary>
        private void RestorePendingMove(ItemDto itemDto)
        {
            Logger.Debug(
                "Restoring pending move from '{0}' ({1}) to item with id {2}",
                itemDto.PathMapping,
                itemDto.ID,
                itemDto.PendingMoveToItemID);

            if (!itemDto.PendingMoveToItemID.HasValue)
            {
                throw new InvalidOperationException("Invalid move target");
            }

            var sourceItem = this.map.FindItem(itemDto.ID);
            var targetItem = this.map.FindItem(itemDto.PendingMoveToItemID.Value);
            if (sourceItem == null || targetItem == null)
            {
                Logger.Warn(
                    "Cannot restore pending move from item with id {0} to item with id {1}: item not found",
                    itemDto.ID,
                    itemDto.PendingMoveToItemID);
                return;
            }

            // Both directions are set before either recalculation, so each state calculation sees
            // the complete link.
            sourceItem.PendingMoveTo = targetItem;
            targetItem.PendingMoveFrom = sourceItem;

            this.itemStateMachineManager.RecalculateItemState(sourceItem);
            this.itemStateMachineManager.RecalculateItemState(targetItem);

            Logger.Debug(
                "Restored pending move from '{0}' to '{1}'",
                itemDto.PathMapping,
                targetItem.PathMapping);
        }

        private void LoadItem(ItemDto itemDto)
        {
            var item = this.itemFactory.CreateItemFromDto(itemDto);
            if (item != null)
            {
                // Stays null when no mapping contains the item's server paths, and the item's
                // local path then becomes null.
                LocalPath newLocalPath = null;

                var mapping = this.map.FindContainingMapping(item.ServerPath, item.ServerFileSpacePath, item.EffectiveServerPath);
                if (mapping != null)
                {
                    newLocalPath = mapping.GetLocalPathByContainedItem(item);
                }

                var oldLocalPath = item.PathMapping.LocalPath;
                // The local path is recomputed from the current mappings. Only when it differs
                // from the stored path are the map entry, the ignore and policy flags and the name
                // conflicts refreshed, and the item marked for recalculation.
                if (newLocalPath != oldLocalPath)
                {
                    item.UpdatePathMapping(new PathMapping(item.ServerPath, newLocalPath));
                    // The previous path must be passed separately, because the item already
                    // carries the new one after the preceding line.
                    this.map.UpdateItemWithNewLocalPath(item, oldLocalPath);

                    // The order matters: RefreshDoesMatchPolicy returns early for ignored items,
                    // leaving their DoesMatchPolicy value unchanged.
                    this.RefreshIsIgnored(item);
                    this.RefreshDoesMatchPolicy(item);

                    this.nameConflictManager.UpdateNameConflicts(item);

                    item.MarkForRecalculation();
                }

                // A folder whose local path is itself a mapping root is linked to that mapping,
                // and the mapping takes over the folder's effective server path.
                var folder = item as Folder;
                if (folder != null && folder.LocalPath != null)
                {
                    var folderMapping = this.map.FindMappingByLocalPath(item.LocalPath);
                    if (folderMapping != null)
                    {
                        folderMapping.EffectiveServerPath = folder.EffectiveServerPath;
                        folder.Mapping = folderMapping;
                    }
                }
            }
        }

        private void LoadPermission(ItemPermission itemPermission)
        {
            var item = this.map.FindItem(itemPermission.ItemID);
            if (item == null)
            {
                throw new ItemException("Cannot find item " + itemPermission.ItemID);
            }

            item.InternalAddPermission(itemPermission.Permission);
        }

        private void RefreshIsIgnored(IInternalItem item)
        {
            if (item.LocalPath != null)
            {
                item.IsIgnored = this.fileSystemEntryFilter.ShouldIgnore(item);
            }
            else
            {
                item.IsIgnored = false; // we have no local path which leads to no accessible file system
            }
        }

        private void RefreshDoesMatchPolicy(IInternalItem item)
        {
            if (item.IsIgnored)
            {
                Logger.Debug("Item '{0}' is ignored due to file system filtering.", item.ServerPath);
                return;
            }

            // The policy sees a SyncableItem typed as Folder for any IInternalFolder and as File
            // otherwise.
            var itemForPolicy = new SyncableItem(
                item.PathMapping,
                item.EffectiveServerPath,
                item is IInternalFolder ? FileSystemEntryType.Folder : FileSystemEntryType.File);

            item.DoesMatchPolicy = this.syncScheduleProvider.DoesItemMatchPolicy(itemForPolicy);
        }
    }
}
