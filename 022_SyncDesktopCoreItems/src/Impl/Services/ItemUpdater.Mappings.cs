/*
 * Keeps the in-memory item map, mappings, share invitations and server tags in step with sync
 * events, and persists the results. Edits to items, mappings or shares mark items for
 * recalculation through itemStateProvider. RecalculateStates then drains those marks in repeated
 * passes. SaveChanges gathers removed items, dirty items and share commands into one repository
 * transaction and raises the matching change events. Adding a mapping first validates it, then
 * reuses a mapping pending removal or creates a folder item for it. Only after that are the
 * folder's and descendants' local paths rewritten.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils.Collections;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common.Repository;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.Events;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Desktop.Core.Items.Impl.Services.Repository;
    using Sync.Desktop.Core.Items.Impl.Services.Repository.Commands;
    using Sync.Desktop.Core.Items.Personalization;
    using Sync.Desktop.Core.Items.StateMachine;

    internal sealed partial class ItemUpdater
    {
        #region Public Methods and Operators

        public void UnmapLinkedFolder(ServerPath path)
        {
            // Unmaps the one linked folder at path that is waiting to be unmapped, and removes it
            // and its descendants from the map.
            Guard.NotNull(path, "path");

            // SingleOrDefault returns null when no folder at path is in ShouldUnmap, and throws if
            // more than one is.
            var linkedFolder =
                map.FindLinkedFolders(path).ToArray()
                   .SingleOrDefault(x => x.State == ItemState.ShouldUnmap);

            if (linkedFolder == null)
            {
                throw new ItemException("Cannot find linked folder.", path);
            }

            // The parent is read before RemoveItem runs, so it can still be marked for
            // recalculation after its child is gone.
            IInternalFolder ownerFolder = linkedFolder.ParentFolder;
            IInternalItem[] itemsToUnmap =
                linkedFolder.GetItemWithDescendants(TraversalDirection.Up).ToArray();

            // Activities are force-completed on every item before any item is removed, not item by
            // item.
            itemsToUnmap.ForEach(item => item.ForceCompleteAllActivities());
            itemsToUnmap.ForEach(RemoveItem);

            ownerFolder.MarkForRecalculation();

            IncrementLocalRevision();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Repeats passes until nothing is marked for recalculation, calling itself with the next
        /// iteration number.
        /// </summary>
        public void RecalculateStates(int iteration = 0)
        {
            if (itemStateProvider.ItemsForRecalculation.Count == 0)
            {
                return;
            }

            // Iterations 6 to 29 log a warning. Only iteration exactly 100 logs an error and
            // stops. Iterations 30 to 99 run silently.
            if (iteration > 5 && iteration < 30)
            {
                Logger.Warn("Recalculating of states seem to be looped. Iteration num is {0}", iteration);
            }
            else if (iteration == 100)
            {
                Logger.Error("Recalculating of states seem to be looped. Iteration num is {0}", iteration);
                return;
            }

            // OrderByDescending buffers every value before yielding the first, so items marked
            // during this pass are left for the next call. Deeper items come first: a path with 3
            // segments is processed before one with 1.
            foreach (IInternalItem item in
                itemStateProvider.ItemsForRecalculation.Values.OrderByDescending(i => i.PathMapping.ServerPath.SegmentCount))
            {
                ProcessMarkedItem(item);
            }

            // The pre-increment passes the new value, so the stack grows one frame per pass, to
            // about 101 at most.
            RecalculateStates(++iteration);
        }

        public void EnableItemSync(IInternalItem internalItem)
        {
            // Does nothing when sync is already enabled, so repeated calls are harmless.
            if (!internalItem.IsSyncEnabled)
            {
                Logger.Debug("Enabling sync for item: '{0}'. ServerPath: '{1}'", internalItem.ID, internalItem.ServerPath);
                internalItem.IsSyncEnabled = true;

                // The local version is marked nonexistent only when it is unmapped, when neither
                // the item nor any ancestor has a name conflict, and when the item has a parent
                // folder.
                if (!internalItem.LocalVersion.IsMapped && !internalItem.HasNameConflict &&
                    !internalItem.DoesAnyAncestorHaveNameConflict && internalItem.ParentFolder != null)
                {
                    internalItem.MarkNotMappedLocalVersionAsNonexistent();
                }
            }
        }

        public void DisableItemSync(IInternalItem internalItem)
        {
            // Only flips the flag. Unlike EnableItemSync, it leaves the versions untouched.
            if (internalItem.IsSyncEnabled)
            {
                Logger.Debug("Disabling sync for item: '{0}'. ServerPath: '{1}'", internalItem.ID, internalItem.ServerPath);
                internalItem.IsSyncEnabled = false;
            }
        }

        public void CompleteActivity(IInternalItem item, ItemActivityCompletionInfo completeActivity)
        {
            // The state machine completes the activity first, then the item's pending
            // recalculation is marked complete.
            itemStateMachineManager.CompleteActivity(item, completeActivity);
            item.CompleteRecalculation();
        }

        public void RemoveServerItemTag(ServerItemKey itemKey, long revision, string tagName)
        {
            // There is no grantor and no extra detail, only the revision carried into the
            // revisioned update.
            var itemServerEventProperties = new ItemServerEventProperties(null, null, revision);
            RevisionedItemUpdate(() =>
            {
                // An item missing from the map is skipped without error, and the revisioned
                // wrapper still runs.
                var item = map.FindMappedItem(itemKey);
                if (item == null)
                {
                    return;
                }

                var serverTags = item.ServerVersion.Metadata.Tags;
                // The tags are copied into a new list, so the server metadata is not changed in
                // place. List.Remove drops only the first matching tag.
                var tags = serverTags != null ? serverTags.ToList() : new List<string>();
                tags.Remove(tagName);

                // An empty result becomes null. For example, tags ["a"] minus "a" gives null tags,
                // while ["a","b"] minus "a" gives ["b"].
                SetVersionMetadata(
                    item,
                    ItemVersionType.Server,
                    GetNewMetadataWithTag(item.ServerVersion.Metadata, tags.Count == 0 ? null : tags.ToArray()));
            }, itemKey, itemServerEventProperties, RevisionUpdateOption.UpdateRevision);
        }

        public void AddServerItemTag(ServerItemKey itemKey, long revision, string tagName)
        {
            var itemServerEventProperties = new ItemServerEventProperties(null, null, revision);
            // Same revision handling as RemoveServerItemTag, but the item lookup and the tag edit
            // are done by SetItemServerTag.
            RevisionedItemUpdate(() => SetItemServerTag(itemKey, tagName), itemKey, itemServerEventProperties, RevisionUpdateOption.UpdateRevision);
        }

        // Menagement of shares

        public void DeleteAllShares(long revision, ServerPath fileSpacePath, RevisionUpdateOption revisionUpdateOption)
        {
            // Each invitation is deleted in its own revisioned update, and every one of them
            // receives the same revision.
            foreach (var shareInvitation in shareInvitationManager.GetInvitations())
            {
                DeleteShare(shareInvitation.TargetPath, revision, fileSpacePath, revisionUpdateOption);
            }
        }

        public void DeleteShare(ServerPath targetPath, long revision, ServerPath fileSpacePath, RevisionUpdateOption revisionUpdateOption)
        {
            // Deletion carries no grantor identity. UpdateShare passes the invitation's grantor
            // instead.
            var itemServerEventProperties = GetItemServerEventProperties(null, revision, revisionUpdateOption);
            RevisionedUpdate(() => DeleteShare(targetPath), GetFileSpace(fileSpacePath), itemServerEventProperties, revisionUpdateOption);
        }

        public void UpdateShare(ShareInvitation shareInvitation, long revision, ServerPath fileSpacePath, RevisionUpdateOption revisionUpdateOption)
        {
            var itemServerEventProperties = GetItemServerEventProperties(shareInvitation.GrantorIdentity, revision, revisionUpdateOption);
            RevisionedUpdate(() => UpdateShare(shareInvitation), GetFileSpace(fileSpacePath), itemServerEventProperties, revisionUpdateOption);
        }

        // Menagement of mappings

        public void ConvertMappingPathsAndAddMapping(LocalPath localPath, ServerPath effectiveServerPath)
        {
            // Adds a mapping for localPath to the folder at effectiveServerPath. It first reuses a
            // mapping that is pending removal, and otherwise creates the folder item if none
            // exists.
            Guard.NotNull(localPath, "localPath");
            Guard.NotNull(effectiveServerPath, "effectiveServerPath");

            Logger.Debug("Trying to add mapping to '{0}'.", localPath);

            // The validator's error object is thrown as it is, so callers receive that exception
            // type.
            MappingValidationResult validationResult =
                mappingValidator.ValidateMappingCreation(localPath, effectiveServerPath);
            if (!validationResult.IsSuccessful)
            {
                throw validationResult.ValidationError;
            }

            // SingleOrDefault throws if two mappings share this effective server path.
            var mappingFromSamePathButDeleted =
                map.GetMappings()
                   .SingleOrDefault(m => (Path)m.EffectiveServerPath == effectiveServerPath);

            // A mapping is revived only when it is pending removal and points at the same local
            // path. In every other case execution falls through to AddMapping, whose conflict
            // check may throw.
            if (mappingFromSamePathButDeleted != null && 
                (Path)mappingFromSamePathButDeleted.LocalPath == localPath &&
                mappingFromSamePathButDeleted.MappingState == MappingState.ToBeRemoved)
            {
                Logger.Debug("Re-enabling existing mapping to folder '{0}'.", localPath);

                // The revived mapping is reset to its initial state and saved to both the map and
                // the settings. Its items are then rewired, and no new item is created.
                mappingFromSamePathButDeleted.MarkAsInitial();
                map.UpdateMapping(mappingFromSamePathButDeleted);
                mappingSettingsManager.AddOrUpdate(MappingSettingMapper.ToMappingSetting(mappingFromSamePathButDeleted));
                UpdateItemsWithNewMapping(mappingFromSamePathButDeleted);

                return;
            }

            // Any existing item at the effective path must be a folder, because the cast below
            // requires it.
            IInternalItem mappedItem = map.GetItemsByEffectivePath(effectiveServerPath).SingleOrDefault();
            IInternalFolder getItemsByLocalPath = (IInternalFolder)mappedItem;
            if (mappedItem == null)
            {
                // The effective parent path must resolve to exactly one folder. The new item's
                // server path is that folder's ServerPath plus the name: a parent ServerPath of /A
                // and a name of B give /A/B.
                IInternalFolder parent = map.GetItemsByEffectivePath(effectiveServerPath.Parent)
                                           .Cast<IInternalFolder>().Single();
                IInternalItem newItem = itemFactory.CreateItem(
                    Guid.NewGuid(),
                    new PathMapping(parent.ServerPath.Append(
                        effectiveServerPath.Name),
                        localPath),
                    FileSystemEntryType.Folder,
                    parent);

                // The freshly created folder's server version is marked nonexistent.
                newItem.MarkVersionAsNonexistent(ItemVersionType.Server);

                getItemsByLocalPath = (IInternalFolder)newItem;
            }

            EnableItemSync(getItemsByLocalPath);
            getItemsByLocalPath.MarkItemAndAncestorsForRecalculation();

            // The mapping is registered with the item's own server and file-space paths, not with
            // effectiveServerPath.
            AddMapping(localPath, getItemsByLocalPath.ServerPath, getItemsByLocalPath.ServerFileSpacePath);
        }

        public void AddMapping(LocalPath localPath, ServerPath serverPath, ServerPath fileSpacePath,  bool markAsPrepared = false)
        {
            Logger.Debug("Adding mapping. LocalPath: '{0}', ServerPath '{1}', FileSpace ServerPath '{2}'.", localPath,
                         serverPath, fileSpacePath);

            // Every existing mapping is checked against serverPath before anything is added.
            foreach (var itemMapping in map.GetMappings())
            {
                ThrowIfConflictFound(itemMapping, serverPath);
            }

            // A prepared mapping starts as UpToDate and an unprepared one starts as Empty.
            var mapping = new Mapping(localPath, serverPath, fileSpacePath, markAsPrepared ? MappingState.UpToDate : MappingState.Empty);
            map.AddMapping(mapping, false);
            mappingSettingsManager.AddOrUpdate(MappingSettingMapper.ToMappingSetting(mapping));

            UpdateItemsWithNewMapping(mapping);
        }

        public void RemoveMapping(LocalPath localPath)
        {
            Logger.Debug("Removing mapping. LocalPath: '{0}'.", localPath);
            // Only the first mapping with this local path is removed. A missing one logs a warning
            // and returns.
            Mapping mapping = map.GetMappings().FirstOrDefault(m => (Path)m.LocalPath == localPath);
            if (mapping == null)
            {
                Logger.Warn("Skip removing mapping LocalPath: '{0}'. Mapping not found.", localPath);
                return;
            }

            if (mapping.MappingState != MappingState.ToBeRemoved)
            {
                // This overload validates the removal again and throws if validation fails.
                MarkMappingForRemoval(mapping.LocalPath);
            }

            IInternalFolder mappedFolder = map.FindMappedItem<IInternalFolder>(mapping.ServerPath, mapping.FileSpacePath);
            // When the folder is missing, the mapping stays marked ToBeRemoved in the map, and the
            // settings and folder are left untouched.
            if (mappedFolder == null)
            {
                Logger.Warn("Could not find mapped folder '{0}'.", localPath);
                return;
            }

            if (mappedFolder.LocalPath != null)
            {
                // Local paths are cleared on the folder and its descendants before the mapping
                // reference is dropped.
                RemoveLocalPathForFolderAndDescendants(mappedFolder);
            }

            mappedFolder.Mapping = null;

            map.RemoveMapping(mapping, true);
            mappingSettingsManager.Remove(mapping.LocalPath);

            mappedFolder.MarkForRecalculation();
        }

        public void UpdateItemsWithNewMapping(Mapping mapping)
        {
            // Nothing happens when the mapped folder is not in the map. In that case the mapping
            // keeps its current effective path.
            IInternalFolder mappedFolder = map.FindMappedItem<IInternalFolder>(mapping.ServerPath, mapping.FileSpacePath);
            if (mappedFolder == null)
            {
                return;
            }

            mapping.EffectiveServerPath = mappedFolder.EffectiveServerPath;
            mappedFolder.Mapping = mapping;

            // The descendants are copied to a list first, because each changed path is re-indexed
            // in the map inside the loop.
            var itemsToUpdate = mappedFolder.GetItemWithDescendants(TraversalDirection.Down).ToList();
            foreach (IInternalItem item in itemsToUpdate)
            {
                LocalPath oldPath = item.PathMapping.LocalPath;
                LocalPath newPath = mapping.GetLocalPathByContainedItem(item);
                // Items whose computed local path is unchanged are left alone and are not marked
                // for recalculation.
                if (oldPath != newPath)
                {
                    item.UpdatePathMapping(new PathMapping(item.ServerPath, newPath));
                    // The map is passed the old path after the item already holds the new one, so
                    // it can move its index entry.
                    map.UpdateItemWithNewLocalPath(item, oldPath);

                    RefreshIsIgnored(item);
                    RefreshDoesMatchPolicy(item);
                    nameConflictManager.UpdateNameConflicts(item);

                    item.MarkForRecalculation();
                }
            }
        }

        public void MarkMappingAsPrepared(LocalPath localPath)
        {
            Mapping mapping =
                map.GetMappings().FirstOrDefault(m => (Path)m.LocalPath == localPath);

            if (mapping == null)
            {
                // A missing mapping throws before anything is changed.
                throw new ItemException("No mapping found for local path '{0}'", localPath);
            }

            // The mapping is marked prepared and persisted before the folder lookup. If the folder
            // is missing, the exception below leaves the mapping already saved as prepared.
            mapping.MarkAsPrepared();

            map.UpdateMapping(mapping);
            mappingSettingsManager.AddOrUpdate(MappingSettingMapper.ToMappingSetting(mapping));

            IInternalFolder mappedFolder = map.FindMappedItem<IInternalFolder>(mapping.ServerPath, mapping.FileSpacePath);
            if (mappedFolder == null)
            {
                throw new ItemException(string.Format("Cannot find mapped folder for mapping: {0}", mapping));
            }

            var itemsToMarkNonexistent = mappedFolder.GetItemWithDescendants(TraversalDirection.Down).ToList();
            foreach (IInternalItem item in itemsToMarkNonexistent)
            {
                // Every item under the mapped folder, including the folder itself, has an unmapped
                // local version marked nonexistent and is queued for recalculation.
                item.MarkNotMappedLocalVersionAsNonexistent();
                item.MarkForRecalculation();
            }
        }

        public void MarkMappingForRemoval(LocalPath localPath)
        {
            MappingValidationResult validationResult = mappingValidator.ValidateMappingRemoval(localPath);
            if (!validationResult.IsSuccessful)
            {
                throw validationResult.ValidationError;
            }

            // Validation runs first. If it passes, the first mapping with this local path is
            // handed on, and that value may be null.
            MarkMappingForRemoval(map.GetMappings().FirstOrDefault(m => (Path)m.LocalPath == localPath));
        }

        public void MarkMappingForRemoval(ServerPath serverPath)
        {
            MappingValidationResult validationResult = mappingValidator.ValidateMappingRemoval(serverPath);
            if (!validationResult.IsSuccessful)
            {
                throw validationResult.ValidationError;
            }

            // Same as the LocalPath overload, but the mapping is matched by ServerPath.
            MarkMappingForRemoval(map.GetMappings().FirstOrDefault(m => (Path)m.ServerPath == serverPath));
        }

        public void SaveChanges()
        {
            // Every repository change collected below goes into this list and is queued as one
            // transaction.
            var commands = new List<IRepositoryCommand>();

            foreach (var item in removedItems.Values)
            {
                commands.Add(new DeleteItemRepositoryCommand(itemRepository, item.ID));
                // The ItemRemoved event is raised before the delete command is actually run by the
                // transaction queue.
                this.RaiseEvent(ItemRemoved, new ItemRemovedEventArgs(item));
            }
            // Removed items are cleared after the loop, so each one is reported only once.
            removedItems.Clear();
            
            foreach (var command in shareInvitationManager.GetCommandsForShareInvitationUpdate())
            {
                // Share updates whose target still has a linked folder are skipped.
                if(!map.FindLinkedFolders(command.ShareInvitationDto.TargetPath).Any())
                {
                    commands.Add(command);
                    this.RaiseEvent(ShareInvitationChanged, new ShareInvitationChangedEventArgs(command.ShareInvitationDto));
                }
            }

            // Mapping and selective-sync settings are saved through their own managers, outside
            // the queued transaction.
            mappingSettingsManager.SaveChanges();

            foreach (var mappingToAddOrUpdate in map.GetMappingsToAddOrUpdate())
            {
                this.RaiseEvent(MappingChanged, new MappingChangedEventArgs(mappingToAddOrUpdate.ConvertToDto()));
            }
            foreach (var mappingToRemove in map.GetMappingsToRemove())
            {
                this.RaiseEvent(MappingRemoved, new MappingRemovedEventArgs(mappingToRemove.ConvertToDto()));
            }
            // Mapping changes are cleared after their events, so the next call does not repeat
            // them.
            map.ClearMappingChanges();

            selectiveSyncSettingsManager.SaveChanges();

            // Each item raises at most one ItemChanged event, even when it is dirty, has dirty
            // permissions and needs a status notification all at once.
            itemStateProvider.ItemsToProcess.Values.ToList().ForEach(
                item =>
                {
                    bool hasAlreadyRaisedEvent = false;
                    if (item.IsDirty)
                    {
                        var itemDto = item.ConvertToDto();
                        commands.Add(new SaveItemRepositoryCommand(itemRepository, itemDto));
                        item.ResetDirty();
                        this.RaiseEvent(ItemChanged, GetItemChangedEventArgs(itemDto));
                        hasAlreadyRaisedEvent = true;
                    }
                    if (item.ArePermissionsDirty)
                    {
                        commands.Add(new SavePermissionsRepositoryCommand(itemRepository, item.ID, item.Permissions));
                        item.ResetPermissionsDirty();
                        if (!hasAlreadyRaisedEvent)
                        {
                            var itemDto = item.ConvertToDto();
                            this.RaiseEvent(ItemChanged, GetItemChangedEventArgs(itemDto));
                            hasAlreadyRaisedEvent = true;
                        }
                    }
                    // A status notification raises an event but adds no repository command.
                    if (item.IsItemStatusNotificationNeeded)
                    {
                        item.ResetItemStatusNotificationNeeded();
                        if (!hasAlreadyRaisedEvent)
                        {
                            var itemDto = item.ConvertToDto();
                            this.RaiseEvent(ItemChanged, GetItemChangedEventArgs(itemDto));
                        }
                    }
                });

            itemsEventDetails.Clear();

            // Share removals are queued regardless of linked folders, unlike the share updates
            // above.
            foreach (var removedShareInvitation in shareInvitationManager.GetCommandsForShareInvitationRemoval())
            {
                commands.Add(removedShareInvitation);
                this.RaiseEvent(ShareInvitationRemoved, new ShareInvitationRemovedEventArgs(removedShareInvitation.TargetPath));
            }

            // When only events occurred, for example a status notification alone, no transaction
            // is queued and the change sequence number stays the same.
            if(commands.Any())
            {
                RepositoryTransactionQueue.EnqueueTransaction(commands);
                // The counter is incremented with Interlocked, so each queued transaction raises
                // it by exactly one.
                Interlocked.Increment(ref lastChangeSequenceNumber);
            }
        }

        public void UpdateItemsSyncPolicy(CancellationToken cancellationToken)
        {
            foreach (var item in map.GetItems())
            {
                // Items without a local path are skipped, but cancellation is still checked for
                // them.
                if (item.LocalPath != null)
                {
                    RefreshIsIgnored(item);
                    RefreshDoesMatchPolicy(item);
                    BreakPendingMovesWhenPossible(item);
                }

                // Cancellation throws partway through the loop, and items already refreshed keep
                // their new ignore and policy state.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        #endregion
    }
}
