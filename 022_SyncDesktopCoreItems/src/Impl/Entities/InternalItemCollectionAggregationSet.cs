/*
 * Keeps running tallies over a set of items, so that questions such as whether any item needs sync
 * or whether every locally existing item is protected are answered from counters instead of by
 * re-scanning the items. Add feeds one value per counter from an item, and Remove takes those same
 * values back out. RegisterPropertyChange moves one item's contribution from an old value to a new
 * one when a property changes. Remove reads the item's current properties, so every change made
 * between Add and Remove must be reported, or the counts drift. Rebuild clears every counter and
 * re-adds a full item list.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Utils;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    /// <summary>
    /// Counters are split by item kind and by existence. File-only, folder-only, server-exists and
    /// local-exists counters take values only from items that meet that condition at the time. The
    /// same condition must therefore be checked again on removal and whenever the item's version
    /// state changes.
    /// </summary>
    internal sealed class InternalItemCollectionAggregationSet
    {
        private readonly BoolValueCounter needsSyncCounter = new BoolValueCounter();
        /// <summary>
        /// Fed only by files. Folders add their aggregated descendant flag to the next counter
        /// instead, so the two together cover locked files at any depth.
        /// </summary>
        private readonly BoolValueCounter isServerVersionLockedByAnotherUserCounter = new BoolValueCounter();
        /// <summary>
        /// Fed only by folders, with each folder's own any-descendant-locked flag. This lets the
        /// tally reach past the items held directly in this set.
        /// </summary>
        private readonly BoolValueCounter isAnyDescendantIsServerVersionLockedByAnotherUserCounter = new BoolValueCounter();
        /// <summary>
        /// Counts each item's whole VersionProtectedFromDeletion flags value. The Local-only view
        /// of the same flags is tracked separately in the last counter.
        /// </summary>
        private readonly VersionProtectedFromDeletionCounter versionProtectedFromDeletionCounter = new VersionProtectedFromDeletionCounter();
        private readonly ItemVersionDeletableStateCounter localVersionDeletableStateCounter = new ItemVersionDeletableStateCounter();
        private readonly ItemVersionDeletableStateCounter serverVersionDeletableStateCounter = new ItemVersionDeletableStateCounter();
        private readonly BoolValueCounter isPendingServerDeletionCounter = new BoolValueCounter();
        private readonly BoolValueCounter isAnyDescendantIsPendingServerDeletionCounter = new BoolValueCounter();
        /// <summary>
        /// Holds entries only for items whose server version exists right now.
        /// OnServerVersionStateChanged adds or drops an item's entry as that state enters or leaves
        /// Exists.
        /// </summary>
        private readonly BoolValueCounter serverVersionExistsAndIsSyncExplicitlyDisabledCounter = new BoolValueCounter();
        /// <summary>
        /// This counter and the next are folder-only and server-exists-only. Both move in and out
        /// together whenever the folder's server state changes.
        /// </summary>
        private readonly BoolValueCounter serverVersionExistsAndIsAnyDescendantIsSyncExplicitlyDisabledCounter = new BoolValueCounter();
        private readonly BoolValueCounter serverVersionExistsAndAreAllDescendantIsSyncExplicitlyDisabledCounter = new BoolValueCounter();
        /// <summary>
        /// Holds one boolean for each item whose local version exists: whether that item's
        /// protection flags include Local.
        /// </summary>
        private readonly BoolValueCounter localVersionExistsAndAreAllDescendantsHaveProtectedCounter = new BoolValueCounter(); 

        public bool AnyHasNeedsSync()
        {
            return needsSyncCounter.Has(true);
        }

        /// <summary>
        /// True when a file in the set is locked by another user, or when a folder reports such a
        /// file among its descendants. Both counters are needed because files and folders feed
        /// different ones.
        /// </summary>
        public bool AnyDescendantHasIsServerVersionLockedByAnotherUser()
        {
            return isServerVersionLockedByAnotherUserCounter.Has(true) || isAnyDescendantIsServerVersionLockedByAnotherUserCounter.Has(true);
        }

        /// <summary>
        /// Like the lock check above, this combines the items' own flags with the folders'
        /// aggregated descendant flags.
        /// </summary>
        public bool AnyDescendantHasIsPendingForServerDeletion()
        {
            return isPendingServerDeletionCounter.Has(true) || isAnyDescendantIsPendingServerDeletionCounter.Has(true);
        }

        public bool AnyServerExistingDescendantsIsSyncExplicitlyDisabled()
        {
            return serverVersionExistsAndIsSyncExplicitlyDisabledCounter.Has(true) ||
                   serverVersionExistsAndIsAnyDescendantIsSyncExplicitlyDisabledCounter.Has(true);
        }

        /// <summary>
        /// Both counters hold only items whose server version exists. Items without a server
        /// version neither satisfy nor break this condition.
        /// </summary>
        public bool AllServerExistingDescendantsIsSyncExplicitlyDisabled()
        {
            return serverVersionExistsAndIsSyncExplicitlyDisabledCounter.All(true) && serverVersionExistsAndAreAllDescendantIsSyncExplicitlyDisabledCounter.All(true);
        }

        public bool AllExistingChildrenHaveLocalVersionProtected()
        {
            // Has(true) is checked together with All(true). The result therefore also requires at
            // least one locally existing item flagged Local, not only the absence of unflagged
            // ones.
            return localVersionExistsAndAreAllDescendantsHaveProtectedCounter.Has(true) && localVersionExistsAndAreAllDescendantsHaveProtectedCounter.All(true);
        }

        public bool AnyHasVersionProtected(VersionProtectedFromDeletion versionProtectedFromDeletion)
        {
            return versionProtectedFromDeletionCounter.Has(versionProtectedFromDeletion);
        }

        /// <summary>
        /// ItemVersionDeletableStateCounter.All returns true when all of its counts are zero. An
        /// empty set therefore answers true for any state here and in
        /// AllHaveServerVersionDeletableState.
        /// </summary>
        public bool AllHaveLocalVersionDeletableState(ItemVersionDeletableState itemVersionDeletableState)
        {
            return localVersionDeletableStateCounter.All(itemVersionDeletableState);
        }

        public bool AnyHasLocalVersionDeletableState(ItemVersionDeletableState itemVersionDeletableState)
        {
            return localVersionDeletableStateCounter.Has(itemVersionDeletableState);
        }
        
        public bool AllHaveServerVersionDeletableState(ItemVersionDeletableState itemVersionDeletableState)
        {
            return serverVersionDeletableStateCounter.All(itemVersionDeletableState);
        }

        public bool AnyHasServerVersionDeletableState(ItemVersionDeletableState itemVersionDeletableState)
        {
            return serverVersionDeletableStateCounter.Has(itemVersionDeletableState);
        }

        /// <summary>
        /// Each property is read once, for its counter. Remove must later see the same property
        /// values to undo exactly this contribution.
        /// </summary>
        public void Add(IInternalItem item)
        {
            Guard.NotNull(item, "item");

            needsSyncCounter.Add(item.NeedsSync);
            versionProtectedFromDeletionCounter.Add(item.VersionProtectedFromDeletion);
            localVersionDeletableStateCounter.Add(item.LocalVersionDeletableState);
            serverVersionDeletableStateCounter.Add(item.ServerVersionDeletableState);
            isPendingServerDeletionCounter.Add(item.IsPendingServerDeletion);
            // Only server-existing items enter this counter. Remove,
            // OnIsSyncExplicitlyDisabledChanged and OnServerVersionStateChanged repeat the same
            // test so their entries line up.
            if (item.ServerVersionState == ItemVersionState.Exists)
            {
                serverVersionExistsAndIsSyncExplicitlyDisabledCounter.Add(item.IsSyncExplicitlyDisabled);
            }
            if (item.LocalVersionState == ItemVersionState.Exists)
            {
                localVersionExistsAndAreAllDescendantsHaveProtectedCounter.Add(item.VersionProtectedFromDeletion.HasFlag(VersionProtectedFromDeletion.Local));
            }

            // The file and folder casts are tested independently. An item that is neither adds
            // only to the general counters above.
            var file = item as IInternalFile;
            if (file != null)
            {
                isServerVersionLockedByAnotherUserCounter.Add(file.IsServerVersionLockedByAnotherUser);
            }

            var folder = item as IInternalFolder;
            if (folder != null)
            {
                isAnyDescendantIsServerVersionLockedByAnotherUserCounter.Add(folder.IsAnyDescendantServerFileLockedByAnotherUser);
                isAnyDescendantIsPendingServerDeletionCounter.Add(folder.AnyDescendantIsPendingForServerDeletion);
                // Folders without a server version add nothing to the two descendant sync-disabled
                // counters.
                if(item.ServerVersionState == ItemVersionState.Exists)
                {
                    serverVersionExistsAndIsAnyDescendantIsSyncExplicitlyDisabledCounter.Add(folder.AnyServerDescendantsHaveSyncDisabled);
                    serverVersionExistsAndAreAllDescendantIsSyncExplicitlyDisabledCounter.Add(folder.AllServerDescendantsHaveSyncDisabled);
                }
            }
        }

        /// <summary>
        /// Mirrors Add. The item's properties must still hold the values it was added with, or the
        /// values last reported through RegisterPropertyChange. Otherwise a counter is decremented
        /// for a value it never counted; ItemVersionDeletableStateCounter asserts against the
        /// negative count this produces.
        /// </summary>
        public void Remove(IInternalItem item)
        {
            Guard.NotNull(item, "item");

            needsSyncCounter.Remove(item.NeedsSync);
            versionProtectedFromDeletionCounter.Remove(item.VersionProtectedFromDeletion);
            localVersionDeletableStateCounter.Remove(item.LocalVersionDeletableState);
            serverVersionDeletableStateCounter.Remove(item.ServerVersionDeletableState);
            isPendingServerDeletionCounter.Remove(item.IsPendingServerDeletion);
            if (item.ServerVersionState == ItemVersionState.Exists)
            {
                serverVersionExistsAndIsSyncExplicitlyDisabledCounter.Remove(item.IsSyncExplicitlyDisabled);
            }
            if (item.LocalVersionState == ItemVersionState.Exists)
            {
                localVersionExistsAndAreAllDescendantsHaveProtectedCounter.Remove(item.VersionProtectedFromDeletion.HasFlag(VersionProtectedFromDeletion.Local));
            }
            
            var file = item as IInternalFile;
            if (file != null)
            {
                isServerVersionLockedByAnotherUserCounter.Remove(file.IsServerVersionLockedByAnotherUser);
            }

            var folder = item as IInternalFolder;
            if (folder != null)
            {
                isAnyDescendantIsServerVersionLockedByAnotherUserCounter.Remove(folder.IsAnyDescendantServerFileLockedByAnotherUser);
                isAnyDescendantIsPendingServerDeletionCounter.Remove(folder.AnyDescendantIsPendingForServerDeletion);
                if (item.ServerVersionState == ItemVersionState.Exists)
                {
                    serverVersionExistsAndIsAnyDescendantIsSyncExplicitlyDisabledCounter.Remove(folder.AnyServerDescendantsHaveSyncDisabled);
                    serverVersionExistsAndAreAllDescendantIsSyncExplicitlyDisabledCounter.Remove(folder.AllServerDescendantsHaveSyncDisabled);
                }
            }
        }

        /// <summary>
        /// Reset runs first, so calling Rebuild again with the same items does not count them
        /// twice.
        /// </summary>
        public void Rebuild(IEnumerable<IInternalItem> items)
        {
            Guard.NotNull(items, "items");

            Reset();

            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Call this only after the item already holds the new value, because each handler asserts
        /// that the item's current property equals NewValue. When T does not match the type a
        /// handler expects, the as-cast yields null and the handler's NotNull guard rejects it.
        /// Property names that no switch lists are ignored.
        /// </summary>
        public void RegisterPropertyChange<T>(IInternalItem item, string propertyName, ValueChange<T> propertyValueChange)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(propertyName, "propertyName");
            Guard.NotNull(propertyValueChange, "propertyValueChange");

            // These names apply to every item. The folder and file switches below are checked as
            // well, not instead.
            switch (propertyName)
            {
                case "NeedsSync":
                    OnNeedsSyncChanged(item, (propertyValueChange as ValueChange<bool>));
                    break;
                case "LocalVersionDeletableState":
                    OnLocalVersionDeletableStateChanged(item, (propertyValueChange as ValueChange<ItemVersionDeletableState>));
                    break;
                case "ServerVersionDeletableState":
                    OnServerVersionDeletableStateChanged(item, (propertyValueChange as ValueChange<ItemVersionDeletableState>));
                    break;
                case "VersionProtectedFromDeletion":
                    OnVersionProtectedFromDeletionChanged(item, (propertyValueChange as ValueChange<VersionProtectedFromDeletion>));
                    break;
                // A version-state change moves the item's entries into or out of the
                // existence-gated counters, rather than updating a value already held there.
                case "ServerVersionState":
                    OnServerVersionStateChanged(item, (propertyValueChange as ValueChange<ItemVersionState>));
                    break;
                case "LocalVersionState":
                    OnLocalVersionStateChanged(item, (propertyValueChange as ValueChange<ItemVersionState>));
                    break;
                case "IsPendingServerDeletion":
                    OnIsPendingServerDeletionChanged(item, (propertyValueChange as ValueChange<bool>));
                    break;
                case "IsSyncExplicitlyDisabled":
                    OnIsSyncExplicitlyDisabledChanged(item, (propertyValueChange as ValueChange<bool>));
                    break;
            }


            // Folder-only property names sent for an item that is not a folder pass through
            // without any effect.
            var folder = item as IInternalFolder;
            if (folder != null)
            {
                switch (propertyName)
                {
                    case "IsAnyDescendantServerFileLockedByAnotherUser":
                        OnIsAnyDescendantIsServerVersionLockedByAnotherUserCounterChanged(folder,
                            (propertyValueChange as ValueChange<bool>));
                        break;
                    case "AnyDescendantIsPendingForServerDeletion":
                        OnAnyDescendantIsPendingServerDeletionChanged(folder, (propertyValueChange as ValueChange<bool>));
                        break;
                    case "AnyServerDescendantsHaveSyncDisabled":
                        OnAnyServerExistingDescendantsIsSyncExplicitlyDisabledChanged(folder, (propertyValueChange as ValueChange<bool>));
                        break;
                    case "AllServerDescendantsHaveSyncDisabled":
                        OnAllServerExistingDescendantsIsSyncExplicitlyDisabledChanged(folder, (propertyValueChange as ValueChange<bool>));
                        break;
                }
            }

            // IsServerVersionLockedByAnotherUser is tracked only for files, matching Add, which
            // feeds that counter only from IInternalFile items.
            var file = item as IInternalFile;
            if (file != null)
            {
                switch (propertyName)
                {
                    case "IsServerVersionLockedByAnotherUser":
                        OnIsServerVersionLockedByAnotherUserChanged(file, (propertyValueChange as ValueChange<bool>));
                        break;
                }
            }
        }

        /// <summary>
        /// Clears all twelve counters. Any counter left out here would carry stale counts through a
        /// Rebuild.
        /// </summary>
        private void Reset()
        {
            needsSyncCounter.Reset();
            versionProtectedFromDeletionCounter.Reset();
            localVersionDeletableStateCounter.Reset();
            serverVersionDeletableStateCounter.Reset();
            isServerVersionLockedByAnotherUserCounter.Reset();
            isAnyDescendantIsServerVersionLockedByAnotherUserCounter.Reset();
            isPendingServerDeletionCounter.Reset();
            isAnyDescendantIsPendingServerDeletionCounter.Reset();
            serverVersionExistsAndIsSyncExplicitlyDisabledCounter.Reset();
            serverVersionExistsAndIsAnyDescendantIsSyncExplicitlyDisabledCounter.Reset();
            serverVersionExistsAndAreAllDescendantIsSyncExplicitlyDisabledCounter.Reset();
            localVersionExistsAndAreAllDescendantsHaveProtectedCounter.Reset();
        }
        // changes

        private void OnNeedsSyncChanged(IInternalItem item, ValueChange<bool> valueChange)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(item.NeedsSync == valueChange.NewValue, "item.NeedsSync == valueChange.NewValue");
            
            // Moves this item's contribution from OldValue to NewValue instead of adding a second
            // entry for the item.
            needsSyncCounter.Update(valueChange.OldValue, valueChange.NewValue);
        }

        private void OnIsServerVersionLockedByAnotherUserChanged(IInternalFile file, ValueChange<bool> valueChange)
        {
            Guard.NotNull(file, "file");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(file.IsServerVersionLockedByAnotherUser == valueChange.NewValue, "file.IsServerVersionLockedByAnotherUser == valueChange.NewValue");

            isServerVersionLockedByAnotherUserCounter.Update(valueChange.OldValue, valueChange.NewValue);
        }

        private void OnIsAnyDescendantIsServerVersionLockedByAnotherUserCounterChanged(IInternalFolder folder, ValueChange<bool> valueChange)
        {
            Guard.NotNull(folder, "folder");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(folder.IsAnyDescendantServerFileLockedByAnotherUser == valueChange.NewValue, "folder.IsAnyDescendantServerFileLockedByAnotherUser == valueChange.NewValue");

            isAnyDescendantIsServerVersionLockedByAnotherUserCounter.Update(valueChange.OldValue, valueChange.NewValue);
        }

        private void OnVersionProtectedFromDeletionChanged(IInternalItem item, ValueChange<VersionProtectedFromDeletion> valueChange)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(item.VersionProtectedFromDeletion == valueChange.NewValue, "item.VersionProtectedFromDeletion == valueChange.NewValue");
            

            // The general flags counter always changes. The Local-only counter changes only if the
            // item exists locally now, matching what Add recorded. For example, flags going from
            // none to Local on a locally existing item turn its entry from false to true.
            versionProtectedFromDeletionCounter.Update(valueChange.OldValue, valueChange.NewValue);
            if (item.LocalVersionState == ItemVersionState.Exists)
            {
                localVersionExistsAndAreAllDescendantsHaveProtectedCounter.Update(valueChange.OldValue.HasFlag(VersionProtectedFromDeletion.Local),
                                                                                      valueChange.NewValue.HasFlag(VersionProtectedFromDeletion.Local));
            }
        }

        private void OnLocalVersionDeletableStateChanged(IInternalItem item, ValueChange<ItemVersionDeletableState> valueChange)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(item.LocalVersionDeletableState == valueChange.NewValue, "item.LocalVersionDeletableState == valueChange.NewValue");
            
            localVersionDeletableStateCounter.Update(valueChange.OldValue, valueChange.NewValue);
        }

        private void OnServerVersionDeletableStateChanged(IInternalItem item, ValueChange<ItemVersionDeletableState> valueChange)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(item.ServerVersionDeletableState == valueChange.NewValue, "item.ServerVersionDeletableState == valueChange.NewValue");
            
            serverVersionDeletableStateCounter.Update(valueChange.OldValue, valueChange.NewValue);
        }

        private void OnIsPendingServerDeletionChanged(IInternalItem item, ValueChange<bool> valueChange)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(item.IsPendingServerDeletion == valueChange.NewValue, "item.IsPendingServerDeletion == valueChange.NewValue");

            isPendingServerDeletionCounter.Update(valueChange.OldValue, valueChange.NewValue);
        }

        private void OnAnyDescendantIsPendingServerDeletionChanged(IInternalFolder folder, ValueChange<bool> valueChange)
        {
            Guard.NotNull(folder, "folder");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(folder.AnyDescendantIsPendingForServerDeletion == valueChange.NewValue, "folder.AnyDescendantIsPendingForServerDeletion == valueChange.NewValue");

            isAnyDescendantIsPendingServerDeletionCounter.Update(valueChange.OldValue, valueChange.NewValue);
        }

        private void OnIsSyncExplicitlyDisabledChanged(IInternalItem item, ValueChange<bool> valueChange)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(item.IsSyncExplicitlyDisabled == valueChange.NewValue, "item.IsSyncExplicitlyDisabled == valueChange.NewValue");
            // Items without a server version have no entry here, so their change is not recorded.
            // OnServerVersionStateChanged reads the item's current value if the item later comes
            // to exist on the server.
            if (item.ServerVersionState == ItemVersionState.Exists)
            {
                serverVersionExistsAndIsSyncExplicitlyDisabledCounter.Update(valueChange.OldValue, valueChange.NewValue);
            }
        }

        private void OnAnyServerExistingDescendantsIsSyncExplicitlyDisabledChanged(IInternalFolder folder, ValueChange<bool> valueChange)
        {
            Guard.NotNull(folder, "folder");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(folder.AnyServerDescendantsHaveSyncDisabled == valueChange.NewValue, "folder.AnyServerDescendantsHaveSyncDisabled == valueChange.NewValue");

            // As with the item's own flag, a folder without a server version has no entry to
            // update here or in the All counterpart below.
            if (folder.ServerVersionState == ItemVersionState.Exists)
            {
                serverVersionExistsAndIsAnyDescendantIsSyncExplicitlyDisabledCounter.Update(valueChange.OldValue, valueChange.NewValue);
            }
        }

        private void OnAllServerExistingDescendantsIsSyncExplicitlyDisabledChanged(IInternalFolder folder, ValueChange<bool> valueChange)
        {
            Guard.NotNull(folder, "folder");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(folder.AllServerDescendantsHaveSyncDisabled == valueChange.NewValue, "folder.AllServerDescendantsHaveSyncDisabled == valueChange.NewValue");

            if (folder.ServerVersionState == ItemVersionState.Exists)
            {
                serverVersionExistsAndAreAllDescendantIsSyncExplicitlyDisabledCounter.Update(valueChange.OldValue, valueChange.NewValue);
            }
        }

        private void OnServerVersionStateChanged(IInternalItem item, ValueChange<ItemVersionState> valueChange)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(item.ServerVersionState == valueChange.NewValue, "item.ServerVersionState == valueChange.NewValue");

            // Old and new states are checked separately. Exists to Exists removes and re-adds the
            // same value, leaving the counts unchanged. Exists to anything else only removes, and
            // anything else to Exists only adds. The removal uses the current
            // IsSyncExplicitlyDisabled value, which matches the counted one because changes to it
            // are recorded while the item exists.
            if (valueChange.OldValue == ItemVersionState.Exists)
            {
                serverVersionExistsAndIsSyncExplicitlyDisabledCounter.Remove(item.IsSyncExplicitlyDisabled);
            }
            if (valueChange.NewValue == ItemVersionState.Exists)
            {
                serverVersionExistsAndIsSyncExplicitlyDisabledCounter.Add(item.IsSyncExplicitlyDisabled);
            }
            
            var folder = item as IInternalFolder;
            if (folder != null)
            {
                // Overload resolution picks the IInternalFolder overload because folder is
                // statically typed as IInternalFolder. This is therefore not a call back into this
                // same method.
                OnServerVersionStateChanged(folder, valueChange);
            }
        }

        private void OnServerVersionStateChanged(IInternalFolder folder, ValueChange<ItemVersionState> valueChange)
        {
            Guard.NotNull(folder, "folder");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(folder.ServerVersionState == valueChange.NewValue, "folder.ServerVersionState == valueChange.NewValue");

            // Uses the folder's current descendant flags. These match the counted entries because
            // changes to them are recorded only while the folder exists on the server.
            if (valueChange.OldValue == ItemVersionState.Exists)
            {
                serverVersionExistsAndIsAnyDescendantIsSyncExplicitlyDisabledCounter.Remove(folder.AnyServerDescendantsHaveSyncDisabled);
                serverVersionExistsAndAreAllDescendantIsSyncExplicitlyDisabledCounter.Remove(folder.AllServerDescendantsHaveSyncDisabled);
            }

            if (valueChange.NewValue == ItemVersionState.Exists)
            {
                serverVersionExistsAndIsAnyDescendantIsSyncExplicitlyDisabledCounter.Add(folder.AnyServerDescendantsHaveSyncDisabled);
                serverVersionExistsAndAreAllDescendantIsSyncExplicitlyDisabledCounter.Add(folder.AllServerDescendantsHaveSyncDisabled);
            }
        }

        private void OnLocalVersionStateChanged(IInternalItem item, ValueChange<ItemVersionState> valueChange)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(valueChange, "valueChange");
            Guard.Assert(item.LocalVersionState == valueChange.NewValue, "folder.LocalVersionState == valueChange.NewValue");

            // Follows the same enter-and-leave pattern as the server state, applied to the
            // Local-protection counter and keyed on the local version state.
            if (valueChange.OldValue == ItemVersionState.Exists)
            {
                localVersionExistsAndAreAllDescendantsHaveProtectedCounter.Remove(item.VersionProtectedFromDeletion.HasFlag(VersionProtectedFromDeletion.Local));
            }
            if (valueChange.NewValue == ItemVersionState.Exists)
            {
                localVersionExistsAndAreAllDescendantsHaveProtectedCounter.Add(item.VersionProtectedFromDeletion.HasFlag(VersionProtectedFromDeletion.Local));
            }
        }
    }
}
