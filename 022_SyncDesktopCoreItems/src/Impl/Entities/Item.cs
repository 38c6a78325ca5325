/*
 * Abstract base for a synchronized entry that holds a server version and a local version side by
 * side, together with name-conflict flags, permissions, a running activity and a derived sync
 * state. Most setters ignore writes that do not change the value, then call MarkDirty,
 * MarkForRecalculation or MarkItemNeedsToNotifyStatus. ProcessDirtyStatus then adds the item to,
 * or removes it from, the shared ItemStateProvider's ItemsToProcess set, keyed by ID. Version
 * changes go through SetVersionMetadata, MarkVersionAsNonexistent and MarkVersionAsNotMapped,
 * which report state and metadata changes to the parent folder and queue recalculation of the item
 * and its ancestors. LoadFromDto writes raw fields and must be followed by CompleteInitialize,
 * which finishes the derived state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Impl.Services;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    /// <summary>
    /// Generic base shared by concrete item kinds; TVersion fixes the version class and TMetadata
    /// the metadata those versions carry, so typed accessors need no casts.
    /// </summary>
    internal abstract class Item<TMetadata, TVersion> : IInternalItem<TMetadata, TVersion>
        where TMetadata : FileSystemEntryMetadata
        where TVersion : class, IInternalItemVersion<TMetadata>
    {
        #region Constants and Fields

        /// <summary>
        /// Shared registry whose keyed sets (ItemsToProcess, ItemsForRecalculation,
        /// ItemsWithFailedActivities, ItemsToRemove) are kept in step with this item's flags.
        /// </summary>
        private readonly ItemStateProvider itemStateProvider;

        private bool hasNameConflict;
        private bool hasUnicodeEquivalentNameConflict;
        private bool hasAlternateNameConflict;

        /// <summary>
        /// Item-level dirty flag; IsDirty also counts dirty versions, so this field alone does not
        /// decide whether the item is queued.
        /// </summary>
        private bool itemIsDirty;
        private bool needsSync;
        /// <summary>
        /// NeedsSync value last reported to the parent by CompleteRecalculation; starts false.
        /// </summary>
        private bool finalStateNeedsSync;
        private bool wasSynced;
        private Dictionary<Identity, Permission> permissionsByIdentity;
        private bool isAnyAncestorInProcess;
        private bool isIgnored;
        private bool hasAncestorLinkedFolderBeingUnlinked;
        private bool shouldRecalculateState;
        private bool isSyncExplicitlyDisabled;
        private GuidIdentity lastModifierIdentity;
        private ItemState state;
        private bool doesMatchPolicy;
        private IInternalItem pendingMoveFrom;
        private IInternalItem pendingMoveTo;
        private bool canReCreateDeletedServerVersion;

        private bool isInProcess;
        private bool isPendingServerDeletion;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// serverVersion, localVersion, pathMapping, currentUserID and itemStateProvider must be
        /// non-null; parentFolder may be null, in which case the ancestor-derived values below are
        /// left at their defaults and EffectiveServerPath stays null until Rename assigns it.
        /// </summary>
        protected Item(Guid id, PathMapping pathMapping, bool hasUnsupportedServerPath, TVersion serverVersion, TVersion localVersion, GuidIdentity currentUserID, IInternalFolder parentFolder, FileSpace containingFileSpace, ItemStateProvider itemStateProvider)
        {
            Guard.NotNull(pathMapping, "pathMapping");
            Guard.NotNull(serverVersion, "serverVersion");
            Guard.NotNull(localVersion, "localVersion");
            Guard.NotNull(currentUserID, "currentUserID");
            Guard.NotNull(itemStateProvider, "itemStateProvider");
            ID = id;
            PathMapping = pathMapping;
            ServerVersion = serverVersion;
            LocalVersion = localVersion;
            CurrentUserID = currentUserID;
            ParentFolder = parentFolder;
            ContainingFileSpace = containingFileSpace;
            this.itemStateProvider = itemStateProvider;
            Activity = new ItemActivityHandler();
            HasUnsupportedServerPath = hasUnsupportedServerPath;
            // Starting dirty makes the ProcessDirtyStatus call at the end of the constructor add
            // the new item to ItemsToProcess.
            itemIsDirty = true;
            doesMatchPolicy = true;
            canReCreateDeletedServerVersion = true;
            if (ParentFolder != null)
            {
                // Builds the effective path from the parent's effective path plus this item's own
                // server name, so the parent must already have its EffectiveServerPath set when
                // the child is created.
                EffectiveServerPath = ParentFolder.EffectiveServerPath.Append(ServerPath.Name);
                // Ancestor conflict and in-process flags are copied once from the parent; later
                // changes reach this item only through the public setters.
                DoesAnyAncestorHaveNameConflict = ParentFolder.HasNameConflict || ParentFolder.DoesAnyAncestorHaveNameConflict;
                DoesAnyAncestorHaveUnicodeEquivalentNameConflict = ParentFolder.HasUnicodeEquivalentNameConflict || ParentFolder.DoesAnyAncestorHaveUnicodeEquivalentNameConflict;
                DoesAnyAncestorHaveAlternateNameConflict = ParentFolder.HasAlternateNameConflict || ParentFolder.DoesAnyAncestorHaveAlternateNameConflict;
                IsAnyAncestorInProcess = ParentFolder.IsInProcess || ParentFolder.IsAnyAncestorInProcess;
                UpdateIsFollowed();
            }

            // Must run last so that it sees the initialized versions when computing IsDirty.
            ProcessDirtyStatus();
        }

        #endregion

        #region Public Properties

        public Guid ID { get; private set; }

        public PathMapping PathMapping { get; private set; }

        public ServerPath ServerPath
        {
            get
            {
                return PathMapping.ServerPath;
            }
        }

        public LocalPath LocalPath
        {
            get
            {
                return PathMapping.LocalPath;
            }
        }

        public bool HasUnsupportedServerPath { get; private set; }

        public TVersion ServerVersion { get; private set; }

        public TVersion LocalVersion { get; private set; }

        /// <summary>
        /// Always yields exactly two versions, server first and local second; AreAllVersionsMapped
        /// and the state checks below rely on covering both.
        /// </summary>
        public IEnumerable<TVersion> InternalVersions
        {
            get
            {
                yield return ServerVersion;
                yield return LocalVersion;
            }
        }

        public bool AreAllVersionsMapped
        {
            get
            {
                return InternalVersions.All(version => version.IsMapped);
            }
        }

        public IInternalFolder ParentFolder { get; private set; }

        /// <summary>
        /// With no parent this is null unless a subclass overrides it.
        /// </summary>
        public virtual Mapping ContainingMapping
        {
            get
            {
                return ParentFolder?.ContainingMapping;
            }
        }

        public virtual IInternalFolder ContainingMappingFolder
        {
            get
            {
                return ParentFolder?.ContainingMappingFolder;
            }
        }

        public FileSpace ContainingFileSpace { get; private set; }

        public ServerPath EffectiveServerPath { get; protected set; }

        public virtual ServerPath ServerFileSpacePath
        {
            get
            {
                return ContainingFileSpace.ServerPath;
            }
        }

        public virtual PermissionLevel PermissionLevel
        {
            get
            {
                return ContainingFileSpace.PermissionLevel;
            }
        }

        /// <summary>
        /// A null dictionary stands for "no permissions"; RemovePermission sets it back to null
        /// when the last entry goes, so callers always get an empty sequence, never null.
        /// </summary>
        public IEnumerable<Permission> Permissions
        {
            get
            {
                if (permissionsByIdentity == null)
                {
                    return Enumerable.Empty<Permission>();
                }

                return permissionsByIdentity.Values;
            }
        }

        public virtual bool IsOwnedByCurrentUser
        {
            get
            {
                return ContainingFileSpace.IsOwnedByCurrentUser;
            }
        }

        /// <summary>
        /// Counts as shared internally when the current user owns the file space and at least one
        /// permission belongs to a GuidIdentity; permissions for other identity types do not count.
        /// </summary>
        public virtual bool IsOwnedAndSharedInternallyByCurrentUser
        {
            get
            {
                return IsOwnedByCurrentUser && Permissions.Any(p => p.Identity is GuidIdentity);
            }
        }

        public virtual bool IsSharedWithCurrentUser
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasAnyPermissions
        {
            get
            {
                return Permissions.Any();
            }
        }

        public bool HasNameConflict
        {
            get
            {
                return hasNameConflict;
            }

            // Only a real change runs OnHasNameConflictChanged, which queues recalculation;
            // repeated writes of the same value do nothing.
            set
            {
                if (value == hasNameConflict)
                {
                    return;
                }

                hasNameConflict = value;
                OnHasNameConflictChanged();
            }
        }

        /// <summary>
        /// Plain flag with no change handling; setting it queues nothing.
        /// </summary>
        public bool DoesAnyAncestorHaveNameConflict { get; set; }

        public bool HasUnicodeEquivalentNameConflict
        {
            get
            {
                return hasUnicodeEquivalentNameConflict;
            }

            set
            {
                if (value == hasUnicodeEquivalentNameConflict)
                {
                    return;
                }

                hasUnicodeEquivalentNameConflict = value;
                OnHasUnicodeEquivalentNameConflictChanged();
            }
        }

        public bool DoesAnyAncestorHaveUnicodeEquivalentNameConflict { get; set; }

        public bool HasAlternateNameConflict
        {
            get
            {
                return hasAlternateNameConflict;
            }

            set
            {
                if (value == hasAlternateNameConflict)
                {
                    return;
                }

                hasAlternateNameConflict = value;
                OnHasAlternateNameConflictChanged();
            }
        }

        public bool DoesAnyAncestorHaveAlternateNameConflict { get; set; }

        /// <summary>
        /// Inverse view of IsSyncExplicitlyDisabled, so writing here goes through that setter's
        /// notifications.
        /// </summary>
        public bool IsSyncEnabled
        {
            get
            {
                return !IsSyncExplicitlyDisabled;
            }

            set
            {
                IsSyncExplicitlyDisabled = !value;
            }
        }

        public bool IsSynced
        {
            get
            {
                return State == ItemState.Synced;
            }
        }

        public virtual bool WasSynced
        {
            get
            {
                return wasSynced;
            }

            // Protected here but writable by any holder of IInternalItem through its explicit
            // implementation; a change updates IsPendingServerDeletion before the item is marked
            // dirty.
            protected set
            {
                if (wasSynced == value)
                {
                    return;
                }

                wasSynced = value;
                OnWasSyncedChanged();
                MarkDirty();
            }
        }

        /// <summary>
        /// False when the server version has no revision, there is no file space, or the file space
        /// is in RemovalNeeded. If the file space has no server revision the result is true.
        /// Otherwise it is true only when the item's revision is greater than the file space
        /// revision and that revision has a value: for example, 12 against 10 gives true, while 10
        /// against 10 gives false.
        /// </summary>
        public virtual bool HasUnconfirmedServerRevision
        {
            get
            {
                if (ServerVersion.Revision.HasValue && ContainingFileSpace != null && ContainingFileSpace.State != ItemState.RemovalNeeded)
                {
                    return ContainingFileSpace.HasServerRevision ?
                        ServerVersion.Revision.GetValueOrDefault() > ContainingFileSpace.ServerRevision.GetValueOrDefault() && ServerVersion.Revision.HasValue && ContainingFileSpace.ServerRevision.HasValue : true;
                }

                return false;
            }
        }

        public GuidIdentity LastModifierIdentity
        {
            get
            {
                return lastModifierIdentity;
            }

            // Unchanged values are ignored; any change marks the item dirty so it gets persisted.
            set
            {
                if (lastModifierIdentity == value)
                {
                    return;
                }

                lastModifierIdentity = value;
                MarkDirty();
            }
        }

        public ItemState LastSavedState { get; set; }

        /// <summary>
        /// Written during recalculation without any notification; the parent learns of the change
        /// only when CompleteRecalculation compares it with finalStateNeedsSync.
        /// </summary>
        public virtual bool NeedsSync
        {
            get
            {
                return needsSync;
            }

            set
            {
                needsSync = value;
            }
        }

        public bool IsIgnored
        {
            get
            {
                return isIgnored;
            }

            // Ignoring or un-ignoring changes the derived state, so a change queues recalculation
            // but does not mark the item dirty.
            set
            {
                if (isIgnored == value)
                {
                    return;
                }

                isIgnored = value;
                MarkForRecalculation();
            }
        }

        public bool DoesMatchPolicy
        {
            get
            {
                return doesMatchPolicy;
            }

            // A policy change also affects whether a deleted server version may be re-created, so
            // it recomputes that flag after queueing recalculation.
            set
            {
                if (doesMatchPolicy == value)
                {
                    return;
                }

                doesMatchPolicy = value;
                MarkForRecalculation();
                UpdateCanReCreateDeletedServerVersion();
            }
        }

        public bool CanReCreateDeletedServerVersion
        {
            get
            {
                return canReCreateDeletedServerVersion;
            }

            // Set only through UpdateCanReCreateDeletedServerVersion from the abstract
            // calculation; a real change is reported to the parent with its old and new values.
            private set
            {
                if (canReCreateDeletedServerVersion == value)
                {
                    return;
                }

                bool oldValue = canReCreateDeletedServerVersion;

                canReCreateDeletedServerVersion = value;
                OnCanReCreateDeletedServerVersionChanged(oldValue, canReCreateDeletedServerVersion);
            }
        }

        public virtual bool HasAncestorLinkedFolderBeingUnlinked
        {
            get
            {
                return hasAncestorLinkedFolderBeingUnlinked;
            }

            set
            {
                if (hasAncestorLinkedFolderBeingUnlinked == value)
                {
                    return;
                }

                hasAncestorLinkedFolderBeingUnlinked = value;
                MarkForRecalculation();
            }
        }

        public ItemVersionState ServerVersionState
        {
            get
            {
                return ServerVersion.State;
            }
        }

        public ItemVersionState LocalVersionState
        {
            get
            {
                return LocalVersion.State;
            }
        }

        public TMetadata ServerVersionMetadata
        {
            get
            {
                return ServerVersion.Metadata;
            }
        }

        public TMetadata LocalVersionMetadata
        {
            get
            {
                return LocalVersion.Metadata;
            }
        }

        /// <summary>
        /// Recomputed by ProcessDirtyStatus as itemIsDirty or any version being dirty; it is never
        /// assigned anywhere else.
        /// </summary>
        public bool IsDirty { get; private set; }

        public bool IsItemStatusNotificationNeeded { get; private set; }

        public bool ArePermissionsDirty { get; private set; }

        /// <summary>
        /// Mirrors membership in ItemsForRecalculation under this ID; TryAdd makes a repeated add
        /// harmless, and the registry is updated before the field so the two agree once the setter
        /// returns.
        /// </summary>
        public bool ShouldRecalculateState
        {
            get
            {
                return shouldRecalculateState;
            }

            set
            {
                if (shouldRecalculateState == value)
                {
                    return;
                }

                if (value)
                {
                    itemStateProvider.ItemsForRecalculation.TryAdd(ID, this);
                }
                else
                {
                    itemStateProvider.ItemsForRecalculation.Remove(ID);
                }

                shouldRecalculateState = value;
            }
        }

        public bool IsInProcess
        {
            get
            {
                return isInProcess;
            }

            // Driven only by UpdateIsInProcess from Activity.IsRunning; a change propagates
            // IsAnyDescendantInProcess to the ancestors.
            private set
            {
                if (isInProcess == value)
                {
                    return;
                }

                isInProcess = value;
                OnIsInProcessChanged();
            }
        }

        public bool IsAnyAncestorInProcess
        {
            get
            {
                return isAnyAncestorInProcess;
            }

            set
            {
                if (isAnyAncestorInProcess == value)
                {
                    return;
                }

                isAnyAncestorInProcess = value;
                MarkForRecalculation();
            }
        }

        public virtual bool ShouldDeleteLocalVersion
        {
            get
            {
                return State == ItemState.ShouldDeleteLocally;
            }
        }

        public ItemState State
        {
            get
            {
                return state;
            }

            // A state change only requests a status notification; it does not set itemIsDirty.
            set
            {
                if (state == value)
                {
                    return;
                }

                state = value;
                MarkItemNeedsToNotifyStatus();
            }
        }

        public bool IsSyncExplicitlyDisabled
        {
            get
            {
                return isSyncExplicitlyDisabled;
            }

            // A change queues recalculation of the item and all its ancestors, notifies the
            // parent, and then marks the item dirty, in that order.
            set
            {
                if (isSyncExplicitlyDisabled == value)
                {
                    return;
                }

                bool oldValue = isSyncExplicitlyDisabled;

                isSyncExplicitlyDisabled = value;
                OnIsSyncExplicitlyDisabledChanged(oldValue, isSyncExplicitlyDisabled);
                MarkDirty();
            }
        }

        public bool HasRunningActivities
        {
            get
            {
                return Activity.IsRunning;
            }
        }

       public bool UnsyncInProcess { get; set; }

        /// <summary>
        /// Set by UpdateIsFollowed as "tagged, or parent followed"; it can also be assigned
        /// directly.
        /// </summary>
        public bool IsFollowed { get; set; }

        public bool HasIsFollowedTag
        {
            get
            {
                return ServerVersion.Metadata.HasTag("my:$followed");
            }
        }

        /// <summary>
        /// With no containing mapping folder the lifted comparison against null gives false, so an
        /// item outside any mapping never reports a mapping to be removed.
        /// </summary>
        public bool HasMappingToBeRemoved
        {
            get
            {
                var folderWithRemovedMapping = ContainingMappingFolder;
                return folderWithRemovedMapping?.ServerVersion.State == ItemVersionState.DoesNotExist;
            }
        }

        public IInternalItem PendingMoveFrom
        {
            get
            {
                return pendingMoveFrom;
            }

            // Both pending-move links store the other item; only a different reference marks this
            // item dirty.
            set
            {
                if (pendingMoveFrom == value)
                {
                    return;
                }

                pendingMoveFrom = value;
                MarkDirty();
            }
        }

        public IInternalItem PendingMoveTo
        {
            get
            {
                return pendingMoveTo;
            }

            set
            {
                if (pendingMoveTo == value)
                {
                    return;
                }

                pendingMoveTo = value;
                MarkDirty();
            }
        }

        public bool IsPendingServerDeletion
        {
            get
            {
                return isPendingServerDeletion;
            }

            // Derived by CalculateIsPendingServerDeletion and reported to the parent on change; it
            // is never set from outside.
            private set
            {
                if (isPendingServerDeletion == value)
                {
                    return;
                }

                bool oldValue = isPendingServerDeletion;

                isPendingServerDeletion = value;
                OnIsPendingServerDeletionChanged(oldValue, isPendingServerDeletion);
            }
        }

        /// <summary>
        /// These explicit members expose the typed generic properties through the non-generic IItem
        /// and IInternalItem interfaces.
        /// </summary>
        IFolder IItem.ParentFolder
        {
            get
            {
                return ParentFolder;
            }
        }

        IItemVersion IItem.ServerVersion
        {
            get
            {
                return ServerVersion;
            }
        }

        IItemVersion IItem.LocalVersion
        {
            get
            {
                return LocalVersion;
            }
        }

        bool IInternalItem.WasSynced
        {
            get
            {
                return WasSynced;
            }

            set
            {
                WasSynced = value;
            }
        }

        IEnumerable<IInternalItemVersion> IInternalItem.InternalVersions
        {
            get
            {
                return InternalVersions;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// True from LoadFromDto until CompleteInitialize runs InternalCompleteInitialize.
        /// </summary>
        protected bool InitializationInProcess { get; private set; }

        public abstract ItemVersionDeletableState ServerVersionDeletableState { get; set; }

        public abstract ItemVersionDeletableState LocalVersionDeletableState { get; set; }

        protected GuidIdentity CurrentUserID { get; private set; }

        /// <summary>
        /// Requires ContainingFileSpace to be set; subclasses may override it.
        /// </summary>
        protected virtual Guid FileSpaceID
        {
            get
            {
                return ContainingFileSpace.ID;
            }
        }

        /// <summary>
        /// Name used by Rename when rebuilding EffectiveServerPath; subclasses may override it,
        /// unlike the ServerPath.Name used in the constructor.
        /// </summary>
        protected virtual string EffectiveName
        {
            get
            {
                return ServerPath.Name;
            }
        }

        protected ItemActivityHandler Activity { get; private set; }

        public abstract VersionProtectedFromDeletion VersionProtectedFromDeletion { get; }

        #endregion

        #region Public Methods and Operators

        public abstract void SetVersionProtectedFromDeletionWithNotify(VersionProtectedFromDeletion itemVersionProtectedFromDeletion);

        /// <summary>
        /// Only Server and Local are valid; any other enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TVersion InternalGetVersion(ItemVersionType versionType)
        {
            switch (versionType)
            {
                case ItemVersionType.Server:
                    return ServerVersion;

                case ItemVersionType.Local:
                    return LocalVersion;

                default:
                    throw new ArgumentOutOfRangeException("versionType");
            }
        }

        /// <summary>
        /// With both versions checked, for example a server version in Exists and a local version
        /// in DoesNotExist, IsAnyVersionInState(Exists) is true while AreAllVersionsInState(Exists)
        /// is false.
        /// </summary>
        public bool IsAnyVersionInState(ItemVersionState versionState)
        {
            return InternalVersions.Any(version => version.State == versionState);
        }

        public bool AreAllVersionsInState(ItemVersionState versionState)
        {
            return InternalVersions.All(version => version.State == versionState);
        }

        public virtual void SetVersionMetadata(ItemVersionType versionType, FileSystemEntryMetadata newMetadata)
        {
            // Metadata of another type makes the cast throw InvalidCastException before any state
            // changes.
            SetVersionMetadata(versionType, (TMetadata)newMetadata);
        }

        public virtual void SetVersionMetadata(ItemVersionType versionType, TMetadata newMetadata)
        {
            Guard.NotNull(newMetadata, "newMetadata");
            // Precondition: the parent's matching version must exist. For the local version this
            // is enforced only when the parent has a local path, so a parent without one does not
            // block setting local metadata.
            if (ParentFolder != null && ParentFolder.InternalGetVersion(versionType).State != ItemVersionState.Exists)
            {
                if (versionType == ItemVersionType.Server || ParentFolder.LocalPath != null)
                {
                    throw new ItemException("Parent folder version does not exist.", this);
                }
            }

            IInternalItemVersion<TMetadata> version = InternalGetVersion(versionType);
            // The state and metadata are captured before SetMetadata so that only real changes
            // raise notifications: the state change first, then the metadata change, which is
            // compared with !=.
            var originalState = version.State;
            var originalMetadata = version.Metadata;
            version.SetMetadata(newMetadata);

            if (originalState != version.State)
            {
                OnVersionStateChanged(versionType, originalState, version.State);
            }

            if (originalMetadata != version.Metadata)
            {
                OnVersionMetadataChanged(versionType, originalMetadata, version.Metadata);
            }

            // Follow-up work such as the follow flag and recalculation runs only if the version
            // reports itself dirty after the update.
            if (version.IsDirty)
            {
                AfterVersionMetadataSet(versionType);
            }
        }

        /// <summary>
        /// Unlike SetVersionMetadata there is no parent check here, and
        /// AfterVersionMarkedAsNonexistent runs whether or not the version became dirty.
        /// </summary>
        public virtual void MarkVersionAsNonexistent(ItemVersionType versionType)
        {
            TVersion version = InternalGetVersion(versionType);
            var originalState = version.State;
            var originalMetadata = version.Metadata;
            version.MarkAsNonexistent();

            if (originalState != version.State)
            {
                OnVersionStateChanged(versionType, originalState, version.State);
            }

            if (originalMetadata != version.Metadata)
            {
                OnVersionMetadataChanged(versionType, originalMetadata, version.Metadata);
            }

            AfterVersionMarkedAsNonexistent(versionType);
        }

        public virtual void MarkNotMappedLocalVersionAsNonexistent()
        {
            // Does nothing when the local version is already mapped.
            if (!LocalVersion.IsMapped)
            {
                // Checked before touching the parent, so an item with a name conflict throws
                // without changing any ancestor.
                if (HasNameConflict)
                {
                    throw new ItemException("Cannot map item with name conflict", this);
                }

                // Parents whose local version is unmapped are handled first, recursively: for
                // a/b/c all unmapped, c calls b, b calls a, and a is marked nonexistent before b,
                // and b before c.
                if (ParentFolder != null && ParentFolder.LocalPath != null && !ParentFolder.LocalVersion.IsMapped)
                {
                    ParentFolder.MarkNotMappedLocalVersionAsNonexistent();
                }

                MarkVersionAsNonexistent(ItemVersionType.Local);
                AfterNotMappedLocalVersionMarkedAsNonexistent();
            }
        }

        public virtual void MarkVersionAsNotMapped(ItemVersionType versionType)
        {
            TVersion version = InternalGetVersion(versionType);
            var originalState = version.State;
            var originalMetadata = version.Metadata;
            version.MarkAsNotMapped();

            if (originalState != version.State)
            {
                OnVersionStateChanged(versionType, originalState, version.State);
            }

            if (originalMetadata != version.Metadata)
            {
                OnVersionMetadataChanged(versionType, originalMetadata, version.Metadata);
            }

            if (version.IsDirty)
            {
                AfterVersionMarkedAsNotMapped(versionType);
            }
        }

        /// <summary>
        /// Only a different mapping is applied; the item is then marked dirty. Without a parent,
        /// EffectiveServerPath becomes the raw ServerPath.
        /// </summary>
        public void Rename(PathMapping newPathMapping)
        {
            if (newPathMapping != PathMapping)
            {
                PathMapping = newPathMapping;
                EffectiveServerPath = ParentFolder != null
                    ? ParentFolder.EffectiveServerPath.Append(EffectiveName)
                    : ServerPath;
                MarkDirty();
            }
        }

        /// <summary>
        /// Requires the server version to exist. Permissions are keyed by identity, so a new
        /// permission for an existing identity replaces the old one; an equal permission is a no-op
        /// and raises no dirty flag.
        /// </summary>
        public void SetPermission(Permission permission)
        {
            if (ServerVersion.State != ItemVersionState.Exists)
            {
                throw new ItemException("Server version does not exist.", this);
            }

            if (permissionsByIdentity == null)
            {
                permissionsByIdentity = new Dictionary<Identity, Permission>();
            }

            var oldPermission = permissionsByIdentity.GetValueOrDefault(permission.Identity);

            if (permission == oldPermission)
            {
                return;
            }

            permissionsByIdentity[permission.Identity] = permission;
            ArePermissionsDirty = true;
            AfterPermissionSetOrRemoved();
        }

        /// <summary>
        /// Adds without the server-state check, equality check or dirty flags that SetPermission
        /// applies; Dictionary.Add throws ArgumentException if the identity is already present.
        /// </summary>
        public void InternalAddPermission(Permission permission)
        {
            if (permissionsByIdentity == null)
            {
                permissionsByIdentity = new Dictionary<Identity, Permission>();
            }

            permissionsByIdentity.Add(permission.Identity, permission);
        }

        /// <summary>
        /// An unknown identity or an empty set is a no-op. Removing the last entry resets the
        /// dictionary to null.
        /// </summary>
        public void RemovePermission(Identity identity)
        {
            if (permissionsByIdentity == null)
            {
                return;
            }

            if (!permissionsByIdentity.Remove(identity))
            {
                return;
            }

            if (!permissionsByIdentity.Any())
            {
                permissionsByIdentity = null;
            }

            ArePermissionsDirty = true;
            AfterPermissionSetOrRemoved();
        }

        public void ReplacePermissions(IEnumerable<Permission> permissions)
        {
            // The input is materialized once, so it is enumerated a single time even if it is a
            // lazy sequence.
            var collectionPermissions = permissions.ToArray();

            // Skips all work when the current set already holds the same elements, or when there
            // is none and the input is empty, so no dirty flag is raised for an identical
            // replacement.
            if ((permissionsByIdentity != null &&
                permissionsByIdentity.Values.ContainsSameElementsAs(collectionPermissions)) ||
                (permissionsByIdentity == null && !collectionPermissions.Any()))
            {
                return;
            }

            if (permissionsByIdentity != null)
            {
                permissionsByIdentity.Clear();
            }
            else
            {
                permissionsByIdentity = new Dictionary<Identity, Permission>();
            }

            // Add is used, so an input with two permissions for one identity throws partway
            // through, after the old entries have already been cleared.
            collectionPermissions.ForEach(permission =>
                {
                    permissionsByIdentity.Add(permission.Identity, permission);
                });

            ArePermissionsDirty = true;
            AfterPermissionSetOrRemoved();
        }

        /// <summary>
        /// Same dispatch as InternalGetVersion; other enum values throw.
        /// </summary>
        public ItemVersionDeletableState GetVersionDeletableState(ItemVersionType versionType)
        {
            switch (versionType)
            {
                case ItemVersionType.Server:
                    return ServerVersionDeletableState;

                case ItemVersionType.Local:
                    return LocalVersionDeletableState;

                default:
                    throw new ArgumentOutOfRangeException("versionType");
            }
        }

        public abstract ItemDto ConvertToDto();

        /// <summary>
        /// Each of these mark and reset methods changes one flag and then calls ProcessDirtyStatus,
        /// so ItemsToProcess membership follows the flag at once.
        /// </summary>
        public void MarkDirty()
        {
            itemIsDirty = true;
            ProcessDirtyStatus();
        }

        public void MarkItemNeedsToNotifyStatus()
        {
            IsItemStatusNotificationNeeded = true;
            ProcessDirtyStatus();
        }

        /// <summary>
        /// Clears the item flag and each version's flag, but not ArePermissionsDirty or
        /// IsItemStatusNotificationNeeded, so the item stays queued while either of those is still
        /// set.
        /// </summary>
        public void ResetDirty()
        {
            itemIsDirty = false;
            InternalVersions.ForEach(version => version.ResetDirty());
            ProcessDirtyStatus();
        }

        public void ResetItemStatusNotificationNeeded()
        {
            IsItemStatusNotificationNeeded = false;
            ProcessDirtyStatus();
        }

        public void ResetPermissionsDirty()
        {
            ArePermissionsDirty = false;
            ProcessDirtyStatus();
        }

        /// <summary>
        /// Queues the item in ItemsForRecalculation; ProcessDirtyStatus re-evaluates ItemsToProcess
        /// but does not itself make the item dirty.
        /// </summary>
        public void MarkForRecalculation()
        {
            ShouldRecalculateState = true;
            ProcessDirtyStatus();
        }

        /// <summary>
        /// Goes upward, so this item is marked first and the root ancestor last.
        /// </summary>
        public void MarkItemAndAncestorsForRecalculation()
        {
            GetItemWithAncestors(TraversalDirection.Up).ForEach(item => item.MarkForRecalculation());
        }

        /// <summary>
        /// The base item has no descendants, so this only covers the item and its ancestors;
        /// folders can override it.
        /// </summary>
        public virtual void MarkItemAndDescendantsAndAncestorsForRecalculation()
        {
            MarkItemAndAncestorsForRecalculation();
        }

        public virtual bool CanStartActivity(ItemActivityStartInfo startInfo)
        {
            // Both the item type must support the activity and the activity handler must allow it
            // to start.
            return this.SupportsActivity(startInfo.ActivityType) && Activity.CanStartActivity(startInfo);
        }

        public void StartActivity(ItemActivityStartInfo startInfo)
        {
            if (!CanStartActivity(startInfo))
            {
                throw new InvalidOperationException("Activity cannot be started.");
            }

            DoStartActivity(startInfo);
        }

        /// <summary>
        /// Non-throwing form of StartActivity; it returns false instead of raising
        /// InvalidOperationException.
        /// </summary>
        public bool TryStartActivity(ItemActivityStartInfo startInfo)
        {
            if (CanStartActivity(startInfo))
            {
                DoStartActivity(startInfo);
                return true;
            }

            return false;
        }

        public void CompleteActivity(ItemActivityCompletionInfo completionInfo)
        {
            // The activity is completed before IsInProcess is updated, so the in-process change
            // and the ancestor IsAnyDescendantInProcess updates see the handler's new running
            // state.
            Activity.CompleteActivity(completionInfo);
            UpdateIsInProcess();
            // A failed activity keeps the item in ItemsWithFailedActivities; any other outcome
            // removes it, so a later success clears an earlier failure.
            if (completionInfo.ActivityState == ItemActivityState.Failed)
            {
                itemStateProvider.ItemsWithFailedActivities.TryAdd(ID, this);
            }
            else
            {
                itemStateProvider.ItemsWithFailedActivities.Remove(ID);
            }

            MarkDirty();
            MarkItemNeedsToNotifyStatus();
        }

        /// <summary>
        /// Reports NeedsSync to the parent only when it differs from the value reported last time:
        /// if finalStateNeedsSync is false and recalculation set needsSync to true, the parent
        /// receives (false, true), and calling this again does nothing.
        /// </summary>
        public void CompleteRecalculation()
        {
            if (finalStateNeedsSync != needsSync)
            {
                OnCompleteRecalculation(finalStateNeedsSync, needsSync);
                finalStateNeedsSync = needsSync;
            }
        }

        public bool CanStartActivityOfType(ItemActivityType activityType)
        {
            // When nothing is running, any type is allowed; while an activity runs, only the same
            // type is allowed.
            return !IsInProcess || Activity.IsOfType(activityType);
        }

        public void ForceCompleteAllActivities()
        {
            if (Activity.IsRunning)
            {
                // IsInProcess is updated only if something was running, so an idle item raises no
                // change events.
                Activity.ForceCompleteActivity();
                UpdateIsInProcess();
            }
        }

        public IEnumerable<IInternalFolder> GetAncestors(TraversalDirection direction)
        {
            return GetAncestors(direction, x => true);
        }

        /// <summary>
        /// The predicate works like TakeWhile: walking stops at the first ancestor that fails it.
        /// Down reverses the result so the root comes first.
        /// </summary>
        public IEnumerable<IInternalFolder> GetAncestors(TraversalDirection direction, Predicate<IInternalFolder> takeWhilePredicate)
        {
            var ancestors = GetAncestors(takeWhilePredicate);
            return direction == TraversalDirection.Up
                ? ancestors
                : ancestors.Reverse();
        }

        /// <summary>
        /// Up gives this item, then its parent, up to the root; Down gives the root first and this
        /// item last.
        /// </summary>
        public IEnumerable<IInternalItem> GetItemWithAncestors(TraversalDirection direction)
        {
            IEnumerable<IInternalItem> ancestors = GetAncestors(direction);
            return direction == TraversalDirection.Up
                ? ancestors.Prepend(this)
                : ancestors.Append(this);
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the setters, so loading raises no dirty
        /// flags, parent notifications or pending-deletion updates; CompleteInitialize must be
        /// called afterwards to finish the derived state.
        /// </summary>
        public virtual void LoadFromDto(ItemDto itemDto)
        {
            InitializationInProcess = true;
            wasSynced = itemDto.WasSynced;
            isSyncExplicitlyDisabled = itemDto.IsSyncExplicitlyDisabled;
        }

        /// <summary>
        /// Keeps membership in ItemsToRemove in step with the argument; repeated calls are harmless
        /// because TryAdd and Remove tolerate duplicates and missing keys.
        /// </summary>
        public void SetRemovalState(bool shouldBeRemoved)
        {
            if (shouldBeRemoved)
            {
                itemStateProvider.ItemsToRemove.TryAdd(ID, this);
            }
            else
            {
                itemStateProvider.ItemsToRemove.Remove(ID);
            }
        }

        /// <summary>
        /// Unlike Rename, this replaces the mapping without recomputing EffectiveServerPath.
        /// </summary>
        public void UpdatePathMapping(PathMapping pathMapping)
        {
            Guard.NotNull(pathMapping, "pathMapping");

            if (pathMapping == PathMapping)
            {
                return;
            }

            PathMapping = pathMapping;
            MarkDirty();
        }

        /// <summary>
        /// Safe to call more than once; the initialization hook runs only after LoadFromDto and
        /// only once per load.
        /// </summary>
        public void CompleteInitialize()
        {
            if (InitializationInProcess)
            {
                InternalCompleteInitialize();
                InitializationInProcess = false;
            }
        }

        public override string ToString()
        {
            // The NameConflictResolveNeeded label shows the HasNameConflict value.
            return string.Format(
                "Type: {0}, ItemState: {1}, PathMapping: {2}, ID: {3}, ServerVersion: {4}, LocalVersion: {5}, ServerFileSpacePath: {6}, " +
                "NameConflictResolveNeeded: {7}, WasSynced: {8}, NeedsSync: {9}, ServerVersionDeletableState: {10}, LocalVersionDeletableState: {11}",
                GetType().Name,
                State,
                PathMapping,
                ID,
                ServerVersion,
                LocalVersion,
                ServerFileSpacePath,
                HasNameConflict,
                WasSynced,
                NeedsSync,
                ServerVersionDeletableState,
                LocalVersionDeletableState);
        }

        IItemVersion IItem.GetVersion(ItemVersionType versionType)
        {
            return InternalGetVersion(versionType);
        }

        IInternalItemVersion IInternalItem.InternalGetVersion(ItemVersionType versionType)
        {
            return InternalGetVersion(versionType);
        }

        #endregion

        #region Methods

        /// <summary>
        /// After loading, IsPendingServerDeletion is recomputed from the loaded versions and
        /// WasSynced, because LoadFromDto bypassed the setter that would have updated it.
        /// </summary>
        protected virtual void InternalCompleteInitialize()
        {
            UpdateIsPendingServerDeletion();
        }

        protected void UpdateCanReCreateDeletedServerVersion()
        {
            CanReCreateDeletedServerVersion = CalculateCanReCreateDeletedServerVersion();
        }

        /// <summary>
        /// Follows the parent's current IsFollowed, so a parent must be up to date before its
        /// children call this.
        /// </summary>
        protected void UpdateIsFollowed()
        {
            IsFollowed = HasIsFollowedTag || (ParentFolder != null && ParentFolder.IsFollowed);
        }

        /// <summary>
        /// Informs the parent of a NeedsSync change using the property name "NeedsSync".
        /// </summary>
        protected virtual void OnCompleteRecalculation(bool oldNeedsSync, bool newNeedsSync)
        {
            ParentFolder?.ChildPropertyChanged(this, "NeedsSync", new ValueChange<bool>(oldNeedsSync, newNeedsSync));
        }

        /// <summary>
        /// Copies identity, sync flags, ownership, activity, pending moves and permissions into the
        /// transfer object; ServerRevision is null when there is no file space.
        /// </summary>
        protected virtual void CopyToDto(ItemDto target)
        {
            target.ID = ID;
            target.PathMapping = PathMapping;
            target.HasUnsupportedServerPath = HasUnsupportedServerPath;
            target.IsInProcess = IsInProcess;
            target.IsSynced = IsSynced;
            target.WasSynced = WasSynced;
            target.NeedsSync = NeedsSync;
            target.IsOwnedByCurrentUser = IsOwnedByCurrentUser;
            target.IsOwnedAndSharedInternallyByCurrentUser = IsOwnedAndSharedInternallyByCurrentUser;
            target.IsSharedWithCurrentUser = IsSharedWithCurrentUser;
            target.FileSpaceID = FileSpaceID;
            target.ServerFileSpacePath = ServerFileSpacePath;
            target.PermissionLevel = PermissionLevel;
            target.IsSyncExplicitlyDisabled = IsSyncExplicitlyDisabled;
            target.State = State;
            target.IsSyncEnabled = IsSyncEnabled;
            target.IsFollowed = IsFollowed;
            target.HasIsFollowedTag = HasIsFollowedTag;
            target.IsIgnored = IsIgnored;
            target.DoesMatchPolicy = DoesMatchPolicy;
            target.Activity = this.Activity.ConvertToDto();
            target.EffectiveServerPath = EffectiveServerPath;
            target.PendingMoveFrom = PendingMoveFrom?.PathMapping;
            target.PendingMoveTo = PendingMoveTo?.PathMapping;
            target.PendingMoveToItemID = PendingMoveTo?.ID;
            target.ServerRevision = ContainingFileSpace?.ServerRevision;
            target.Permissions = Permissions.ToArray();
        }

        /// <summary>
        /// New metadata may add or remove the followed tag, so that flag is refreshed before
        /// recalculation is queued.
        /// </summary>
        protected virtual void AfterVersionMetadataSet(ItemVersionType versionType)
        {
            UpdateIsFollowed();
            MarkItemAndNonExistingAncestorsForRecalculation(versionType);
        }

        /// <summary>
        /// Marks this item, then each ancestor whose opposite version is missing and which was
        /// synced before. Ancestors that do not match are skipped but do not stop the walk: for
        /// example, after setting local metadata on a file, a grandparent with no server version
        /// that WasSynced is marked even if the parent is not.
        /// </summary>
        protected virtual void MarkItemAndNonExistingAncestorsForRecalculation(ItemVersionType versionType)
        {
            var oppositeVersion = versionType == ItemVersionType.Local
                ? ItemVersionType.Server
                : ItemVersionType.Local;

            MarkForRecalculation();

            GetAncestors(TraversalDirection.Up)
                .Where(i => i.GetVersion(oppositeVersion).State != ItemVersionState.Exists && i.WasSynced)
                .ForEach(item => item.MarkForRecalculation());
        }

        protected virtual void AfterVersionMarkedAsNonexistent(ItemVersionType versionType)
        {
            MarkItemAndAncestorsForRecalculation();

            // Once the server version is gone, its permissions no longer apply, so they are
            // dropped and flagged for persistence.
            if (versionType == ItemVersionType.Server && permissionsByIdentity != null && permissionsByIdentity.Any())
            {
                permissionsByIdentity = null;
                ArePermissionsDirty = true;
            }
        }

        protected virtual void AfterNotMappedLocalVersionMarkedAsNonexistent()
        {
            MarkItemAndAncestorsForRecalculation();
        }

        protected virtual void AfterVersionMarkedAsNotMapped(ItemVersionType versionType)
        {
            MarkItemAndAncestorsForRecalculation();

            // Same permission drop as when the server version becomes nonexistent.
            if (versionType == ItemVersionType.Server && permissionsByIdentity != null && permissionsByIdentity.Any())
            {
                permissionsByIdentity = null;
                ArePermissionsDirty = true;
            }
        }

        /// <summary>
        /// Each of the three name-conflict kinds only queues recalculation of this item.
        /// </summary>
        protected virtual void OnHasNameConflictChanged()
        {
            MarkForRecalculation();
        }

        protected virtual void OnHasUnicodeEquivalentNameConflictChanged()
        {
            MarkForRecalculation();
        }

        protected virtual void OnHasAlternateNameConflictChanged()
        {
            MarkForRecalculation();
        }

        protected virtual void OnIsInProcessChanged()
        {
            // Sets the flag directly rather than through MarkForRecalculation, so ItemsToProcess
            // is not re-evaluated here.
            ShouldRecalculateState = true;

            var ancestors = GetAncestors(TraversalDirection.Up);

            if (IsInProcess)
            {
                // Once this item starts, every ancestor is marked as having a descendant in
                // process.
                ancestors.ForEach(folder => folder.IsAnyDescendantInProcess = true);
            }
            else
            {
                // If there is no descendant that is in process then set IsAnyDescendantInProcess to false.
                ancestors.ForEach(
                    folder => folder.IsAnyDescendantInProcess = folder.Children.Any(i => i.IsInProcess) || folder.Children.OfType<IInternalFolder>().Any(i => i.IsAnyDescendantInProcess));
            }
        }

        protected virtual void AfterPermissionSetOrRemoved()
        {
            MarkItemAndAncestorsForRecalculation();
        }

        /// <summary>
        /// Only the two delete activities and the four name-conflict resolutions are supported
        /// here; subclasses override this to allow more.
        /// </summary>
        protected virtual bool SupportsActivity(ItemActivityType activityType)
        {
            return activityType.IsOneOf(
                ItemActivityType.DeleteFromServer,
                ItemActivityType.DeleteLocally,
                ItemActivityType.ResolveNameConflict,
                ItemActivityType.ResolveServerAlternateNameConflict,
                ItemActivityType.ResolveLocalUnicodeEquivalentNameConflict,
                ItemActivityType.ResolveServerUnicodeEquivalentNameConflict);
        }

        /// <summary>
        /// True when the file still exists on the server, is missing locally and was synced before;
        /// for example, a synced file that was deleted locally is waiting for its server deletion.
        /// </summary>
        protected virtual bool CalculateIsPendingServerDeletion()
        {
            return ServerVersionState == ItemVersionState.Exists && LocalVersionState == ItemVersionState.DoesNotExist && WasSynced;
        }

        protected void OnWasSyncedChanged()
        {
            UpdateIsPendingServerDeletion();
        }

        protected void UpdateIsPendingServerDeletion()
        {
            IsPendingServerDeletion = CalculateIsPendingServerDeletion();
        }

        /// <summary>
        /// Any value other than Local is treated as the server version.
        /// </summary>
        protected void OnVersionStateChanged(ItemVersionType versionType, ItemVersionState oldValue, ItemVersionState newValue)
        {
            if (versionType == ItemVersionType.Local)
            {
                OnLocalVersionStateChanged(oldValue, newValue);
            }
            else
            {
                OnServerVersionStateChanged(oldValue, newValue);
            }
        }

        protected void OnVersionMetadataChanged(ItemVersionType versionType, TMetadata oldValue, TMetadata newValue)
        {
            if (versionType == ItemVersionType.Local)
            {
                OnLocalVersionMetadataChanged(oldValue, newValue);
            }
            else
            {
                OnServerVersionMetadataChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// The parent is notified before the pending-deletion flag is recomputed, so a
        /// pending-deletion change reaches the parent as a second, separate notification.
        /// </summary>
        private void OnLocalVersionStateChanged(ItemVersionState oldValue, ItemVersionState newValue)
        {
            ParentFolder?.ChildPropertyChanged(this, "LocalVersionState", new ValueChange<ItemVersionState>(oldValue, newValue));
            UpdateIsPendingServerDeletion();
        }

        private void OnServerVersionStateChanged(ItemVersionState oldValue, ItemVersionState newValue)
        {
            ParentFolder?.ChildPropertyChanged(this, "ServerVersionState", new ValueChange<ItemVersionState>(oldValue, newValue));
            UpdateIsPendingServerDeletion();
        }

        private void OnLocalVersionMetadataChanged(TMetadata oldValue, TMetadata newValue)
        {
            ParentFolder?.ChildPropertyChanged(this, "LocalVersionMetadata", new ValueChange<TMetadata>(oldValue, newValue));
        }

        private void OnServerVersionMetadataChanged(TMetadata oldValue, TMetadata newValue)
        {
            ParentFolder?.ChildPropertyChanged(this, "ServerVersionMetadata", new ValueChange<TMetadata>(oldValue, newValue));
        }

        private void OnIsPendingServerDeletionChanged(bool oldValue, bool newValue)
        {
            ParentFolder?.ChildPropertyChanged(this, "IsPendingServerDeletion", new ValueChange<bool>(oldValue, newValue));
        }

        private void OnCanReCreateDeletedServerVersionChanged(bool oldValue, bool newValue)
        {
            ParentFolder?.ChildPropertyChanged(this, "CanReCreateDeletedServerVersion", new ValueChange<bool>(oldValue, newValue));
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Lazy walk up the ParentFolder links from the direct parent, ending at the root or at the
        /// first ancestor that fails the predicate; it is re-run on each enumeration.
        /// </summary>
        private IEnumerable<IInternalFolder> GetAncestors(Predicate<IInternalFolder> takeWhilePredicate)
        {
            for (IInternalFolder ancestor = ParentFolder; ancestor != null && takeWhilePredicate(ancestor); ancestor = ancestor.ParentFolder)
            {
                yield return ancestor;
            }
        }

        private void DoStartActivity(ItemActivityStartInfo startInfo)
        {
            // The activity is started before IsInProcess is recomputed, so the change handlers see
            // the running state.
            Activity.StartActivity(startInfo);
            UpdateIsInProcess();
        }

        private void UpdateIsInProcess()
        {
            IsInProcess = Activity.IsRunning;
        }

        private void OnIsSyncExplicitlyDisabledChanged(bool oldValue, bool newValue)
        {
            // Recalculation of the item and its ancestors is queued before the parent is notified.
            MarkItemAndAncestorsForRecalculation();
            ParentFolder?.ChildPropertyChanged(this, "IsSyncExplicitlyDisabled", new ValueChange<bool>(oldValue, newValue));
        }

        private void ProcessDirtyStatus()
        {
            // The versions are dirty-checked too, so a version changed without MarkDirty still
            // keeps the item queued.
            IsDirty = itemIsDirty || InternalVersions.Any(v => v.IsDirty);

            // Any of the three flags keeps the item in ItemsToProcess; it is removed only when all
            // are clear.
            if (IsDirty || ArePermissionsDirty || IsItemStatusNotificationNeeded)
            {
                itemStateProvider.ItemsToProcess.TryAdd(ID, this);
            }
            else
            {
                itemStateProvider.ItemsToProcess.Remove(ID);
            }
        }

        #endregion

        /// <summary>
        /// Each concrete item type decides whether a deleted server version may be re-created; the
        /// result is applied through UpdateCanReCreateDeletedServerVersion.
        /// </summary>
        protected abstract bool CalculateCanReCreateDeletedServerVersion();
    }
}
