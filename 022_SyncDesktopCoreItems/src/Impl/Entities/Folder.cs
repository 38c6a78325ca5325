/*
 * Models a folder node in an item tree: it keeps its children keyed by ID and derives aggregate
 * flags from them, such as needs-sync, protection from deletion, local and server deletable
 * states, sync-disabled descendants, pending server deletion and server locks held by another
 * user. A child reports each change through ChildPropertyChanged, which updates an aggregation set
 * and then runs the matching Update method. Each private setter acts only on a real change and
 * then reports to its own parent the same way, so changes climb toward the root. Reads call
 * EnsureInitializeCompleted, which finishes a deferred initialization that registers every child
 * and computes each aggregate once. Changes that flow downward, such as name conflicts, in-process
 * state, unlinking and versions becoming nonexistent or unmapped, are pushed to descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Services;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
	internal class Folder : Item<FolderMetadata, IInternalFolderVersion>, IInternalFolder
	{
		#region Members

		/// <summary>
		/// Stays null until the first AddChild, and Children yields an empty sequence until then.
		/// Children are keyed by their ID.
		/// </summary>
		private Dictionary<Guid, IInternalItem> children;
		/// <summary>
		/// A non-null mapping makes this folder the ContainingMappingFolder for itself and for
		/// every descendant that has no nearer mapping.
		/// </summary>
		private Mapping mapping;
		/// <summary>
		/// The protection set on this folder alone, through
		/// SetVersionProtectedFromDeletionWithNotify. The calculated field below merges it with the
		/// children's protection.
		/// </summary>
		private VersionProtectedFromDeletion ownVersionProtectedFromDeletion;
		private VersionProtectedFromDeletion calculatedVersionProtectedFromDeletion;
		private bool allExistingChildrenHaveLocalVersionProtected;

		/// <summary>
		/// The deletable state set directly on this folder. The calculated field merges it with the
		/// children and is what the public getter returns.
		/// </summary>
		private ItemVersionDeletableState ownLocalVersionDeletableState;
		private ItemVersionDeletableState calculatedLocalVersionDeletableState;

		private ItemVersionDeletableState ownServerVersionDeletableState;
		private ItemVersionDeletableState calculatedServerVersionDeletableState;

		private bool allLocalChildrenCanBeDeleted;
		private bool allServerChildrenCanBeDeleted;
		private bool isAnyDescendantInProcess;
		private bool isAnyDescendantServerFileLockedByAnotherUser;
		private bool doesAnyDescendantNeedSync;
		private bool anyServerDescendantsHaveSyncDisabled;
		private bool allServerDescendantsHaveSyncDisabled;
		private bool anyDescendantIsPendingForServerDeletion;

		private bool calculatedNeedsSync;

		/// <summary>
		/// Holds the children registered for aggregation, added after initialization or during
		/// InternalCompleteInitialize. Every Update method reads its aggregates from here instead
		/// of walking Children.
		/// </summary>
		private readonly InternalItemCollectionAggregationSet childrenAggregationSet = new InternalItemCollectionAggregationSet();

		#endregion

		#region Constructors

		public Folder(Guid id,
			PathMapping pathMapping,
			bool hasUnsupportedServerPath,
			Sync.Common.Entities.Identities.GuidIdentity currentUserID,
			IInternalFolder parentFolder,
			FileSpace containingFileSpace,
			ItemStateProvider itemStateProvider)
			: base(id, pathMapping, hasUnsupportedServerPath, new FolderVersion(ItemVersionType.Server), new FolderVersion(ItemVersionType.Local), currentUserID, parentFolder, containingFileSpace, itemStateProvider)
		{
			// At construction the aggregation set is still empty, so these values reflect only
			// this folder's own state until children are registered.
			UpdateLocalVersionDeletableState();
			UpdateServerVersionDeletableState();
			UpdateAllServerDescendantsHaveSyncDisabled();
		}

		#endregion

		#region Properties

		public Mapping Mapping
		{
			get
			{
				return this.mapping;
			}
			set
			{
				// Notifies the parent only on a real change, passing the old and new mapping.
				if (this.mapping != value)
				{
					Mapping oldMapping = this.mapping;
					this.mapping = value;
					this.ParentFolder?.ChildPropertyChanged(this, nameof(this.Mapping), new ValueChange<Mapping>(oldMapping, this.mapping));
				}
			}
		}

		public override IInternalFolder ContainingMappingFolder
		{
			get
			{
				// Searches upward for the nearest folder with a mapping, starting with this one.
				// It returns null if no folder up to the root has one.
				if (this.mapping != null)
				{
					return this;
				}

				return this.ParentFolder?.ContainingMappingFolder;
			}
		}

		public override Mapping ContainingMapping
		{
			get
			{
				// Same upward search as ContainingMappingFolder, but it returns the mapping
				// itself.
				if (this.mapping != null)
				{
					return this.mapping;
				}

				return this.ParentFolder?.ContainingMapping;
			}
		}

		public bool IsAnyDescendantInProcess
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.isAnyDescendantInProcess;
			}
			// This setter is public and is not derived from the children here. A change only marks
			// this folder for recalculation.
			set
			{
				if (this.isAnyDescendantInProcess == value)
				{
					return;
				}

				this.isAnyDescendantInProcess = value;
				this.OnIsAnyDescendantInProcessChanged();
			}
		}

		public override bool NeedsSync
		{
			get
			{
				this.EnsureInitializeCompleted();
				// Combines the own flag with the descendants. For example, a folder that does not
				// need sync itself but has one child file that does reports true.
				return base.NeedsSync || this.DoesAnyDescendantNeedSync;
			}
			set
			{
				// Compares against the own flag only, not the combined value. The parent learns of
				// the combined value through CalculatedNeedsSync, which UpdateNeedsSync refreshes
				// on recalculation or when DoesAnyDescendantNeedSync changes.
				if (base.NeedsSync == value)
				{
					return;
				}

				base.NeedsSync = value;
				this.OnOwnNeedsSyncChanged();
			}
		}

		public bool DoesAnyDescendantNeedSync
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.doesAnyDescendantNeedSync;
			}
			private set
			{
				if (this.doesAnyDescendantNeedSync == value)
				{
					return;
				}

				// A change recomputes CalculatedNeedsSync, which may notify the parent, and marks
				// the item as needing to notify its status.
				this.doesAnyDescendantNeedSync = value;
				this.OnDoesAnyDescendantNeedSyncChanged();
			}
		}

		public bool IsAnyDescendantServerFileLockedByAnotherUser
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.isAnyDescendantServerFileLockedByAnotherUser;
			}
			private set
			{
				if (this.isAnyDescendantServerFileLockedByAnotherUser == value)
				{
					return;
				}

				// The parent gets the old and new value. After that, this folder and its ancestors
				// are marked for recalculation.
				bool oldValue = this.isAnyDescendantServerFileLockedByAnotherUser;
				this.isAnyDescendantServerFileLockedByAnotherUser = value;
				if (oldValue != this.IsAnyDescendantServerFileLockedByAnotherUser)
				{
					this.ParentFolder?.ChildPropertyChanged(this, nameof(this.IsAnyDescendantServerFileLockedByAnotherUser), new ValueChange<bool>(oldValue, this.IsAnyDescendantServerFileLockedByAnotherUser));
				}

				this.OnIsAnyDescendantServerFileLockedByAnotherUserChanged();
			}
		}

		public bool AllExistingChildrenHaveLocalVersionProtected
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.allExistingChildrenHaveLocalVersionProtected;
			}
			private set
			{
				if (this.allExistingChildrenHaveLocalVersionProtected == value)
				{
					return;
				}

				bool oldValue = this.allExistingChildrenHaveLocalVersionProtected;
				this.allExistingChildrenHaveLocalVersionProtected = value;
				// Forwards the change to the parent, whose ChildPropertyChanged handles this name
				// only when the sender is a folder.
				this.OnAllExistingChildrenHaveLocalVersionProtectedChanged(oldValue, this.allExistingChildrenHaveLocalVersionProtected);
			}
		}

		public bool AllExistingChildrenFilesHaveSyncDisabled
		{
			get
			{
				this.EnsureInitializeCompleted();
				// Counts only direct child files that exist both locally and on the server. When
				// there are none, All returns true.
				return this.Children.Where(x => x.GetFileSystemEntryType() == Sync.Common.Entities.FileSystem.FileSystemEntryType.File && x.LocalVersion.State == ItemVersionState.Exists && x.ServerVersion.State == ItemVersionState.Exists).All(x => x.IsSyncExplicitlyDisabled);
			}
		}

		public bool AnyExistingUnsyncedChildrenFilesHaveLocalVersionProtected
		{
			get
			{
				this.EnsureInitializeCompleted();
				// Looks at direct child files that exist locally and have sync explicitly
				// disabled. Any returns false when there are none.
				return this.Children.Where(x => x.GetFileSystemEntryType() == Sync.Common.Entities.FileSystem.FileSystemEntryType.File && x.LocalVersion.State == ItemVersionState.Exists && x.IsSyncExplicitlyDisabled).Any(x => x.VersionProtectedFromDeletion.HasFlag(VersionProtectedFromDeletion.Local));
			}
		}

		public bool AllExistingUnsyncedChildrenFilesHaveLocalVersionProtected
		{
			get
			{
				this.EnsureInitializeCompleted();
				// Same filter as the previous property, but All returns true when no file matches.
				return this.Children.Where(x => x.GetFileSystemEntryType() == Sync.Common.Entities.FileSystem.FileSystemEntryType.File && x.LocalVersion.State == ItemVersionState.Exists && x.IsSyncExplicitlyDisabled).All(x => x.VersionProtectedFromDeletion.HasFlag(VersionProtectedFromDeletion.Local));
			}
		}

		public bool AnyDescendantIsPendingForServerDeletion
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.anyDescendantIsPendingForServerDeletion;
			}
			private set
			{
				if (this.anyDescendantIsPendingForServerDeletion == value)
				{
					return;
				}

				bool oldValue = this.anyDescendantIsPendingForServerDeletion;
				this.anyDescendantIsPendingForServerDeletion = value;
				// Forwarded to the parent so the flag climbs toward the root.
				this.ParentFolder?.ChildPropertyChanged(this, nameof(this.AnyDescendantIsPendingForServerDeletion), new ValueChange<bool>(oldValue, this.anyDescendantIsPendingForServerDeletion));
			}
		}

		/// <summary>
		/// This folder's own protection, without the children.
		/// CalculateCanReCreateDeletedServerVersion reads it.
		/// </summary>
		public VersionProtectedFromDeletion OwnVersionProtected => this.ownVersionProtectedFromDeletion;

		public bool HasChildrenWithUndeterminedDeletableState
		{
			get
			{
				this.EnsureInitializeCompleted();
				// True if any registered child has Undetermined on either the local side or the
				// server side.
				return this.childrenAggregationSet.AnyHasLocalVersionDeletableState(ItemVersionDeletableState.Undetermined) ||
					   this.childrenAggregationSet.AnyHasServerVersionDeletableState(ItemVersionDeletableState.Undetermined);
			}
		}

		public bool AllLocalChildrenCanBeDeleted
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.allLocalChildrenCanBeDeleted;
			}
			private set
			{
				if (value == this.allLocalChildrenCanBeDeleted)
				{
					return;
				}

				this.allLocalChildrenCanBeDeleted = value;
				// A change only marks the item dirty. The parent is not notified.
				this.MarkDirty();
			}
		}

		public bool AllServerChildrenCanBeDeleted
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.allServerChildrenCanBeDeleted;
			}
			private set
			{
				if (value == this.allServerChildrenCanBeDeleted)
				{
					return;
				}

				this.allServerChildrenCanBeDeleted = value;
				this.MarkDirty();
			}
		}

		public bool AllServerDescendantsHaveSyncDisabled
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.allServerDescendantsHaveSyncDisabled;
			}
			private set
			{
				if (this.allServerDescendantsHaveSyncDisabled == value)
				{
					return;
				}

				bool oldValue = this.allServerDescendantsHaveSyncDisabled;
				this.allServerDescendantsHaveSyncDisabled = value;
				// Reported to the parent, whose handler for folder senders recomputes its own
				// value, so the flag aggregates up the tree.
				this.ParentFolder?.ChildPropertyChanged(this, nameof(this.AllServerDescendantsHaveSyncDisabled), new ValueChange<bool>(oldValue, this.allServerDescendantsHaveSyncDisabled));
			}
		}

		public bool AnyServerDescendantsHaveSyncDisabled
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.anyServerDescendantsHaveSyncDisabled;
			}
			private set
			{
				if (this.anyServerDescendantsHaveSyncDisabled == value)
				{
					return;
				}

				bool oldValue = this.anyServerDescendantsHaveSyncDisabled;
				this.anyServerDescendantsHaveSyncDisabled = value;
				this.ParentFolder?.ChildPropertyChanged(this, nameof(this.AnyServerDescendantsHaveSyncDisabled), new ValueChange<bool>(oldValue, this.anyServerDescendantsHaveSyncDisabled));
			}
		}

		/// <summary>
		/// Falls back to an empty sequence while the dictionary has not been created.
		/// </summary>
		public IEnumerable<IInternalItem> Children => this.children?.Values ?? Enumerable.Empty<IInternalItem>();

		/// <summary>
		/// Returns the merged value straight from the field, without the EnsureInitializeCompleted
		/// call that CalculatedVersionProtected makes.
		/// </summary>
		public override VersionProtectedFromDeletion VersionProtectedFromDeletion => this.calculatedVersionProtectedFromDeletion;

		public override bool HasAncestorLinkedFolderBeingUnlinked
		{
			get
			{
				return base.HasAncestorLinkedFolderBeingUnlinked;
			}
			set
			{
				// Stops on an unchanged value. Otherwise it passes the value to each child, and
				// child folders in turn pass it to theirs through this same setter.
				if (this.HasAncestorLinkedFolderBeingUnlinked == value)
				{
					return;
				}

				base.HasAncestorLinkedFolderBeingUnlinked = value;

				foreach (IInternalItem item in this.Children)
				{
					item.HasAncestorLinkedFolderBeingUnlinked = value;
				}
			}
		}

		/// <summary>
		/// Gets the calculated local version deletable state or sets the own local version deletable state of this folder.
		/// The deletable state for the whole local version depends on the children and 
		/// cannot be set explicitly on a folder.
		/// </summary>
		public override ItemVersionDeletableState LocalVersionDeletableState
		{
			// Returns the merged state. Assigning through the setter changes only the own part,
			// and the calculated value is recomputed from it and the children.
			get
			{
				this.EnsureInitializeCompleted();
				return this.CalculatedLocalVersionDeletableState;
			}
			set
			{
				// An unchanged own state skips the recompute.
				if (this.ownLocalVersionDeletableState == value)
				{
					return;
				}

				this.ownLocalVersionDeletableState = value;
				this.UpdateLocalVersionDeletableState();
			}
		}

		/// <summary>
		/// Gets the calculated server version deletable state or sets the own server version deletable state of this folder.
		/// The deletable state for the whole server version depends on the children and 
		/// cannot be set explicitly on a folder.
		/// </summary>
		public override ItemVersionDeletableState ServerVersionDeletableState
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.CalculatedServerVersionDeletableState;
			}
			set
			{
				if (this.ownServerVersionDeletableState == value)
				{
					return;
				}

				this.ownServerVersionDeletableState = value;
				this.UpdateServerVersionDeletableState();
			}
		}

		IFolderVersion IItem<FolderMetadata, IFolderVersion>.ServerVersion => this.ServerVersion;

		IFolderVersion IItem<FolderMetadata, IFolderVersion>.LocalVersion => this.LocalVersion;

		internal VersionProtectedFromDeletion CalculatedVersionProtected
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.calculatedVersionProtectedFromDeletion;
			}
			private set
			{
				if (this.calculatedVersionProtectedFromDeletion == value)
				{
					return;
				}

				VersionProtectedFromDeletion oldValue = this.calculatedVersionProtectedFromDeletion;
				this.calculatedVersionProtectedFromDeletion = value;
				// Reports under the name VersionProtectedFromDeletion so that the parent's
				// ChildPropertyChanged switch hits that case.
				this.ParentFolder?.ChildPropertyChanged(this, nameof(this.VersionProtectedFromDeletion), new ValueChange<VersionProtectedFromDeletion>(oldValue, this.calculatedVersionProtectedFromDeletion));
			}
		}

		internal ItemVersionDeletableState CalculatedLocalVersionDeletableState
		{
			get
			{
				this.EnsureInitializeCompleted();
				return calculatedLocalVersionDeletableState;
			}
			private set
			{
				if (calculatedLocalVersionDeletableState == value)
				{
					return;
				}

				ItemVersionDeletableState oldValue = calculatedLocalVersionDeletableState;
				calculatedLocalVersionDeletableState = value;
				// Reports under LocalVersionDeletableState so the parent runs
				// UpdateLocalVersionDeletableState, then marks this item dirty.
				this.ParentFolder?.ChildPropertyChanged(this, nameof(this.LocalVersionDeletableState), new ValueChange<ItemVersionDeletableState>(oldValue, calculatedLocalVersionDeletableState));
				this.MarkDirty();
			}
		}

		internal ItemVersionDeletableState CalculatedServerVersionDeletableState
		{
			get
			{
				this.EnsureInitializeCompleted();
				return calculatedServerVersionDeletableState;
			}
			private set
			{
				if (calculatedServerVersionDeletableState == value)
				{
					return;
				}

				ItemVersionDeletableState oldValue = calculatedServerVersionDeletableState;
				calculatedServerVersionDeletableState = value;
				// Reports under ServerVersionDeletableState so the parent runs
				// UpdateServerVersionDeletableState.
				this.ParentFolder?.ChildPropertyChanged(this, nameof(this.ServerVersionDeletableState), new ValueChange<ItemVersionDeletableState>(oldValue, calculatedServerVersionDeletableState));
				this.MarkDirty();
			}
		}

		internal bool CalculatedNeedsSync
		{
			get
			{
				this.EnsureInitializeCompleted();
				return this.calculatedNeedsSync;
			}
			private set
			{
				if (this.calculatedNeedsSync == value)
				{
					return;
				}

				bool oldValue = this.calculatedNeedsSync;
				this.calculatedNeedsSync = value;

				// Reports under NeedsSync, so the parent runs UpdateDoesAnyDescendantNeedSync.
				// This is the path by which needs-sync reaches the root.
				this.ParentFolder?.ChildPropertyChanged(this, nameof(this.NeedsSync), new ValueChange<bool>(oldValue, this.calculatedNeedsSync));
			}
		}

		#endregion

		#region Methods

		public virtual void AddChild(IInternalItem item)
		{
			// Guard.NotNull rejects a null item. Adding an ID already present makes Dictionary.Add
			// throw.
			Guard.NotNull(item, nameof(item));

			if (this.children == null)
			{
				this.children = new Dictionary<Guid, IInternalItem>();
			}

			this.children.Add(item.ID, item);

			// During initialization, aggregation waits for InternalCompleteInitialize, which
			// registers each child and computes every aggregate once.
			if (!this.InitializationInProcess)
			{
				// The child is registered before the Update calls because each of them reads the
				// aggregation set.
				this.childrenAggregationSet.Add(item);

				this.UpdateDoesAnyDescendantNeedSync();
				this.UpdateIsAnyDescendantServerFileLockedByAnotherUser();
				this.UpdateVersionProtectedFromDeletion();
				this.UpdateAllExistingChildrenHaveLocalVersionProtected();
				this.UpdateLocalVersionDeletableState();
				this.UpdateServerVersionDeletableState();
				this.UpdateCanReCreateDeletedServerVersion();
				this.UpdateAnyDescendantIsPendingForServerDeletion();
				this.UpdateAnyServerDescendantsHaveSyncDisabled();
				this.UpdateAllServerDescendantsHaveSyncDisabled();
				this.MarkItemAndAncestorsForRecalculation();
			}
		}

		/// <summary>
		/// An unknown ID or an empty folder is a no-op. Unlike AddChild, there is no initialization
		/// check here.
		/// </summary>
		public virtual void RemoveChild(Guid itemID)
		{
			if (this.children == null || !this.children.ContainsKey(itemID))
			{
				return;
			}

			IInternalItem removedItem = this.children[itemID];
			this.children.Remove(itemID);
			// The item is removed from the aggregation set first, so the recomputed aggregates no
			// longer count it.
			this.childrenAggregationSet.Remove(removedItem);

			this.UpdateDoesAnyDescendantNeedSync();
			this.UpdateIsAnyDescendantServerFileLockedByAnotherUser();
			this.UpdateVersionProtectedFromDeletion();
			this.UpdateAllExistingChildrenHaveLocalVersionProtected();
			this.UpdateLocalVersionDeletableState();
			this.UpdateServerVersionDeletableState();
			this.UpdateCanReCreateDeletedServerVersion();
			this.UpdateAnyDescendantIsPendingForServerDeletion();
			this.UpdateAnyServerDescendantsHaveSyncDisabled();
			this.UpdateAllServerDescendantsHaveSyncDisabled();
			this.MarkItemAndAncestorsForRecalculation();
		}

		public override void LoadFromDto(ItemDto itemDto)
		{
			// The cast throws InvalidCastException if the DTO is not a FolderDto.
			FolderDto folderDto = (FolderDto)itemDto;
			base.LoadFromDto(folderDto);

			this.ServerVersion.LoadFromDto(folderDto.ServerVersion);
			this.LocalVersion.LoadFromDto(folderDto.LocalVersion);
		}

		public override ItemDto ConvertToDto()
		{
			FolderDto folderDto = new FolderDto();
			this.CopyToDto(folderDto);

			return folderDto;
		}

		public override void MarkItemAndDescendantsAndAncestorsForRecalculation()
		{
			// Up order visits the deepest descendants first. Every descendant is marked before the
			// base handles this item.
			this.GetDescendants(TraversalDirection.Up).ForEach(d => d.MarkForRecalculation());
			base.MarkItemAndDescendantsAndAncestorsForRecalculation();
		}

		public IEnumerable<IInternalItem> GetDescendants(TraversalDirection direction, int? maxDepth = null)
		{
			// Starts at depth 1, the direct children.
			return Folder.GetDescendants(this, direction, maxDepth, 1);
		}

		public IEnumerable<IInternalItem> GetItemWithDescendants(TraversalDirection direction, int? maxDepth = null)
		{
			IEnumerable<IInternalItem> enumerable = this.GetDescendants(direction, maxDepth);
			// Down puts this folder before its descendants, and Up puts it after them, so parents
			// always follow their children.
			return direction == TraversalDirection.Down ?
				enumerable.Prepend(this) :
				enumerable.Append(this);
		}

		public void ChildPropertyChanged<T>(IInternalItem sender, string propertyName, ValueChange<T> propertyValueChange)
		{
			Guard.NotNull(sender, nameof(sender));
			Guard.NotNull(propertyName, nameof(propertyName));
			Guard.NotNull(propertyValueChange, nameof(propertyValueChange));

			// Ignored during initialization, because InternalCompleteInitialize computes the
			// aggregates afterwards.
			if (this.InitializationInProcess)
			{
				return;
			}

			// Ignores a sender that is not a current child, such as an item that has already been
			// removed.
			if (this.children?.ContainsKey(sender.ID) != true)
			{
				return;
			}

			// The change is registered before the switch so the Update methods read the new
			// aggregate.
			this.childrenAggregationSet.RegisterPropertyChange(sender, propertyName, propertyValueChange);

			switch (propertyName)
			{
				case nameof(this.NeedsSync):
					this.UpdateDoesAnyDescendantNeedSync();
					break;

				case nameof(this.LocalVersionDeletableState):
					this.UpdateLocalVersionDeletableState();
					break;

				case nameof(this.ServerVersionDeletableState):
					this.UpdateServerVersionDeletableState();
					break;

				case nameof(this.VersionProtectedFromDeletion):
					// Snapshots both values so this folder and its ancestors are marked for
					// recalculation only when either one actually changed.
					VersionProtectedFromDeletion oldVersionProtectedFromDeletion = this.calculatedVersionProtectedFromDeletion;
					bool oldAllExistingChildrenHaveLocalVersionProtected = this.allExistingChildrenHaveLocalVersionProtected;
					this.UpdateVersionProtectedFromDeletion();
					this.UpdateAllExistingChildrenHaveLocalVersionProtected();

					if (oldVersionProtectedFromDeletion != this.calculatedVersionProtectedFromDeletion || oldAllExistingChildrenHaveLocalVersionProtected != this.allExistingChildrenHaveLocalVersionProtected)
					{
						this.MarkItemAndAncestorsForRecalculation();
					}
					break;

				// A child's existence changing alters which children count for
				// AllExistingChildrenHaveLocalVersionProtected.
				case nameof(this.LocalVersionState):
					this.UpdateAllExistingChildrenHaveLocalVersionProtectedWithMarkForRecalculate();
					break;

				case nameof(this.ServerVersionState):
					this.UpdateAllExistingChildrenHaveLocalVersionProtectedWithMarkForRecalculate();
					this.UpdateAnyServerDescendantsHaveSyncDisabled();
					this.UpdateAllServerDescendantsHaveSyncDisabled();
					break;

				// Recomputes this folder's value, which depends on whether any child can re-create
				// its deleted server version, and marks only this folder.
				case nameof(this.CanReCreateDeletedServerVersion):
					this.UpdateCanReCreateDeletedServerVersion();
					this.MarkForRecalculation();
					break;

				case nameof(this.IsSyncExplicitlyDisabled):
					this.UpdateAnyServerDescendantsHaveSyncDisabled();
					this.UpdateAllServerDescendantsHaveSyncDisabled();
					break;

				case nameof(this.IsPendingServerDeletion):
					this.UpdateAnyDescendantIsPendingForServerDeletion();
					break;
			}

			// These names are aggregates that only child folders report.
			if (sender is IInternalFolder childFolder)
			{
				switch (propertyName)
				{
					case nameof(this.AllExistingChildrenHaveLocalVersionProtected):
						this.UpdateAllExistingChildrenHaveLocalVersionProtectedWithMarkForRecalculate();
						break;

					case nameof(this.AnyServerDescendantsHaveSyncDisabled):
						this.UpdateAnyServerDescendantsHaveSyncDisabled();
						break;

					case nameof(this.AllServerDescendantsHaveSyncDisabled):
						this.UpdateAllServerDescendantsHaveSyncDisabled();
						break;

					case nameof(this.AnyDescendantIsPendingForServerDeletion):
						this.UpdateAnyDescendantIsPendingForServerDeletion();
						break;

					case nameof(this.IsAnyDescendantServerFileLockedByAnotherUser):
						this.UpdateIsAnyDescendantServerFileLockedByAnotherUser();
						break;
				}
			}

			// A child file's own lock is folded into the lock flag for descendants.
			if (sender is IInternalFile childFile)
			{
				switch (propertyName)
				{
					case nameof(childFile.IsServerVersionLockedByAnotherUser):
						this.UpdateIsAnyDescendantServerFileLockedByAnotherUser();
						break;
				}
			}
		}

		public override void SetVersionProtectedFromDeletionWithNotify(VersionProtectedFromDeletion itemVersionProtectedFromDeletion)
		{
			// Only the own protection is stored. The merged value is recomputed, and re-creation
			// is reassessed because it depends on the own Local flag.
			if (this.ownVersionProtectedFromDeletion == itemVersionProtectedFromDeletion)
			{
				return;
			}

			this.ownVersionProtectedFromDeletion = itemVersionProtectedFromDeletion;
			this.UpdateVersionProtectedFromDeletion();
			this.UpdateCanReCreateDeletedServerVersion();
		}

		public IFolderVersion GetVersion(ItemVersionType versionType)
		{
			return this.InternalGetVersion(versionType);
		}

		public override string ToString()
		{
			return $"{base.ToString()}, DoesAnyDescendantNeedSync: {this.DoesAnyDescendantNeedSync}";
		}

		protected override void InternalCompleteInitialize()
		{
			this.UpdateIsFollowed();

			// Each child completes its own initialization before being registered, so its
			// aggregates are final. This makes initialization run bottom-up.
			foreach (IInternalItem child in this.Children)
			{
				child.CompleteInitialize();
				this.childrenAggregationSet.Add(child);
			}

			this.UpdateDoesAnyDescendantNeedSync();
			this.UpdateIsAnyDescendantServerFileLockedByAnotherUser();
			this.UpdateVersionProtectedFromDeletion();
			this.UpdateAllExistingChildrenHaveLocalVersionProtected();
			this.UpdateLocalVersionDeletableState();
			this.UpdateServerVersionDeletableState();
			this.UpdateAnyDescendantIsPendingForServerDeletion();
			this.UpdateAnyServerDescendantsHaveSyncDisabled();
			this.UpdateAllServerDescendantsHaveSyncDisabled();
			// The base completion runs last, after all aggregates are computed.
			base.InternalCompleteInitialize();
		}

		protected override bool CalculateCanReCreateDeletedServerVersion()
		{
			// Example: with its own protection flagged Local and DoesMatchPolicy true, the folder
			// returns true without looking at its children. Otherwise it returns true if any child
			// can re-create.
			if (this.OwnVersionProtected.HasFlag(VersionProtectedFromDeletion.Local) && this.DoesMatchPolicy)
			{
				return true;
			}

			return this.Children.Any(c => c.CanReCreateDeletedServerVersion);
		}

		protected override void AfterVersionMetadataSet(ItemVersionType versionType)
		{
			// Marks every descendant, deepest first, before the base handling.
			this.GetDescendants(TraversalDirection.Up).ForEach(d => d.MarkForRecalculation());
			base.AfterVersionMetadataSet(versionType);
		}

		protected override void AfterVersionMarkedAsNonexistent(ItemVersionType versionType)
		{
			this.Children.ForEach(
				child =>
				{
					// Only children whose version of that type is mapped are marked nonexistent.
					if (child.InternalGetVersion(versionType).IsMapped)
					{
						child.MarkVersionAsNonexistent(versionType);
					}
				});

			// After the children are updated, the whole branch and its ancestors are marked for
			// recalculation.
			this.MarkItemAndDescendantsAndAncestorsForRecalculation();
			base.AfterVersionMarkedAsNonexistent(versionType);
		}

		protected override void OnCompleteRecalculation(bool oldNeedsSync, bool newNeedsSync)
		{
			// Ignores the arguments and recomputes the combined value from the own flag and the
			// descendants.
			this.UpdateNeedsSync();
		}

		protected override void AfterVersionMarkedAsNotMapped(ItemVersionType versionType)
		{
			this.Children.ForEach(
				child =>
				{
					// Only mapped child versions are marked as not mapped.
					if (child.InternalGetVersion(versionType).IsMapped)
					{
						child.MarkVersionAsNotMapped(versionType);
					}
				});

			base.AfterVersionMarkedAsNotMapped(versionType);
		}

		protected override void AfterPermissionSetOrRemoved()
		{
			this.MarkItemAndDescendantsAndAncestorsForRecalculation();
		}

		protected override bool SupportsActivity(ItemActivityType activityType)
		{
			// Adds folder-specific activities to the ones the base supports.
			return base.SupportsActivity(activityType) ||
				   activityType.IsOneOf(
					   ItemActivityType.CreateLocally, ItemActivityType.CreateOnServer, ItemActivityType.ForceUnmap,
					   ItemActivityType.PrepareMappedFolder,
					   ItemActivityType.RemoveMapping,
					   ItemActivityType.FixLocalPath,
					   ItemActivityType.MoveOnServer,
					   ItemActivityType.MoveLocally,
					   ItemActivityType.UnsyncFilesWithProtectedLocalVersion);
		}

		protected override void OnHasNameConflictChanged()
		{
			base.OnHasNameConflictChanged();

			IEnumerable<IInternalItem> descendants = this.GetDescendants(TraversalDirection.Down);
			if (this.HasNameConflict)
			{
				// Setting the conflict marks every descendant true.
				descendants.ForEach(item => item.DoesAnyAncestorHaveNameConflict = true);
			}
			else
			{
				// Clearing it recomputes each descendant from its parent. Down order reaches
				// parents before children, so the chain stays correct. Example: if A clears its
				// conflict, and its child B has its own conflict with child C under B, then B
				// becomes false and C stays true because of B.
				descendants.ForEach(item => item.DoesAnyAncestorHaveNameConflict = item.ParentFolder.HasNameConflict || item.ParentFolder.DoesAnyAncestorHaveNameConflict);
			}
		}

		protected override void OnHasUnicodeEquivalentNameConflictChanged()
		{
			base.OnHasUnicodeEquivalentNameConflictChanged();

			IEnumerable<IInternalItem> descendants = this.GetDescendants(TraversalDirection.Down);
			if (this.HasUnicodeEquivalentNameConflict)
			{
				descendants.ForEach(item => item.DoesAnyAncestorHaveUnicodeEquivalentNameConflict = true);
			}
			else
			{
				// Same parent-first recomputation as for name conflicts.
				descendants.ForEach(item => item.DoesAnyAncestorHaveUnicodeEquivalentNameConflict = item.ParentFolder.HasUnicodeEquivalentNameConflict || item.ParentFolder.DoesAnyAncestorHaveUnicodeEquivalentNameConflict);
			}
		}

		protected override void OnHasAlternateNameConflictChanged()
		{
			base.OnHasAlternateNameConflictChanged();

			IEnumerable<IInternalItem> descendants = this.GetDescendants(TraversalDirection.Down);
			if (this.HasAlternateNameConflict)
			{
				descendants.ForEach(item => item.DoesAnyAncestorHaveAlternateNameConflict = true);
			}
			else
			{
				descendants.ForEach(item => item.DoesAnyAncestorHaveAlternateNameConflict = item.ParentFolder.HasAlternateNameConflict || item.ParentFolder.DoesAnyAncestorHaveAlternateNameConflict);
			}
		}

		protected override void OnIsInProcessChanged()
		{
			base.OnIsInProcessChanged();

			IEnumerable<IInternalItem> descendants = this.GetDescendants(TraversalDirection.Down);
			if (this.IsInProcess)
			{
				descendants.ForEach(item => item.IsAnyAncestorInProcess = true);
			}
			else
			{
				// Same parent-first pattern: each descendant is in process if its parent is, or if
				// any of the parent's ancestors is.
				descendants.ForEach(item => item.IsAnyAncestorInProcess = item.ParentFolder.IsInProcess || item.ParentFolder.IsAnyAncestorInProcess);
			}
		}

		protected virtual void CopyToDto(FolderDto target)
		{
			base.CopyToDto(target);

			target.ServerVersion = this.ServerVersion.ConvertToDto();
			target.LocalVersion = this.LocalVersion.ConvertToDto();
			target.DoesAnyDescendantNeedSync = this.DoesAnyDescendantNeedSync;
			target.IsAnyDescendantInProcess = this.IsAnyDescendantInProcess;
			// A null mapping is written as null.
			target.Mapping = this.Mapping != null ? this.Mapping.ConvertToDto() : null;
		}

		private static IEnumerable<IInternalItem> GetDescendants(IInternalFolder folder, TraversalDirection direction, int? maxDepth, int currentDepth)
		{
			// With maxDepth 1, only direct children are yielded. With 0, nothing is yielded. A
			// null maxDepth has no limit.
			if (maxDepth.HasValue && currentDepth > maxDepth)
			{
				yield break;
			}

			foreach (IInternalItem child in folder.Children)
			{
				// Down yields each child before its subtree (pre-order).
				if (direction == TraversalDirection.Down)
				{
					yield return child;
				}

				if (child is IInternalFolder childFolder)
				{
					foreach (IInternalItem descendant in Folder.GetDescendants(childFolder, direction, maxDepth, currentDepth + 1))
					{
						yield return descendant;
					}
				}

				// Up yields each child after its subtree (post-order), so leaves come first.
				if (direction == TraversalDirection.Up)
				{
					yield return child;
				}
			}
		}

		/// <summary>
		/// Finishes the deferred initialization on the first read.
		/// </summary>
		private void EnsureInitializeCompleted()
		{
			if (this.InitializationInProcess)
			{
				this.CompleteInitialize();
			}
		}

		private void OnOwnNeedsSyncChanged()
		{
		}

		private void OnDoesAnyDescendantNeedSyncChanged()
		{
			this.UpdateNeedsSync();
			this.MarkItemNeedsToNotifyStatus();
		}

		private void OnIsAnyDescendantServerFileLockedByAnotherUserChanged()
		{
			this.MarkItemAndAncestorsForRecalculation();
		}

		private void OnIsAnyDescendantInProcessChanged()
		{
			this.MarkForRecalculation();
		}

		private void OnAllExistingChildrenHaveLocalVersionProtectedChanged(bool oldValue, bool newValue)
		{
			this.ParentFolder?.ChildPropertyChanged(this, nameof(this.AllExistingChildrenHaveLocalVersionProtected), new ValueChange<bool>(oldValue, newValue));
		}

		private void UpdateNeedsSync()
		{
			// Merges the own flag with the descendants. A change is reported to the parent through
			// the CalculatedNeedsSync setter.
			this.CalculatedNeedsSync = base.NeedsSync || this.DoesAnyDescendantNeedSync;
		}

		private void UpdateIsAnyDescendantServerFileLockedByAnotherUser()
		{
			this.IsAnyDescendantServerFileLockedByAnotherUser = this.childrenAggregationSet.AnyDescendantHasIsServerVersionLockedByAnotherUser();
		}

		private void UpdateVersionProtectedFromDeletion()
		{
			// The own value is compared with ==, so an own value of Both counts for neither side
			// here. It is caught by the Both check below.
			bool hasServerVersionProtected = this.childrenAggregationSet.AnyHasVersionProtected(VersionProtectedFromDeletion.Server) || this.ownVersionProtectedFromDeletion == VersionProtectedFromDeletion.Server;
			bool hasLocalVersionProtected = this.childrenAggregationSet.AnyHasVersionProtected(VersionProtectedFromDeletion.Local) || this.ownVersionProtectedFromDeletion == VersionProtectedFromDeletion.Local;

			// Example: one child protected on the server and another protected locally gives Both,
			// even though no single item has Both.
			if (this.childrenAggregationSet.AnyHasVersionProtected(VersionProtectedFromDeletion.Both) || this.ownVersionProtectedFromDeletion == VersionProtectedFromDeletion.Both || (hasServerVersionProtected && hasLocalVersionProtected))
			{
				this.CalculatedVersionProtected = VersionProtectedFromDeletion.Both;
			}
			else if (hasServerVersionProtected)
			{
				this.CalculatedVersionProtected = VersionProtectedFromDeletion.Server;
			}
			else if (hasLocalVersionProtected)
			{
				this.CalculatedVersionProtected = VersionProtectedFromDeletion.Local;
			}
			else
			{
				this.CalculatedVersionProtected = VersionProtectedFromDeletion.None;
			}
		}

		private void UpdateLocalVersionDeletableState()
		{
			// Recorded separately from the merged state below.
			this.AllLocalChildrenCanBeDeleted = this.childrenAggregationSet.AllHaveLocalVersionDeletableState(ItemVersionDeletableState.CanDelete);

			// Precedence runs Undetermined, then CannotDelete, then CanDelete. Example: own
			// CanDelete, one child CannotDelete and another Undetermined gives Undetermined.
			if (this.ownLocalVersionDeletableState == ItemVersionDeletableState.Undetermined || this.childrenAggregationSet.AnyHasLocalVersionDeletableState(ItemVersionDeletableState.Undetermined))
			{
				this.CalculatedLocalVersionDeletableState = ItemVersionDeletableState.Undetermined;
			}
			else if (this.ownLocalVersionDeletableState == ItemVersionDeletableState.CannotDelete || this.childrenAggregationSet.AnyHasLocalVersionDeletableState(ItemVersionDeletableState.CannotDelete))
			{
				this.CalculatedLocalVersionDeletableState = ItemVersionDeletableState.CannotDelete;
			}
			else
			{
				this.CalculatedLocalVersionDeletableState = ItemVersionDeletableState.CanDelete;
			}
		}

		private void UpdateServerVersionDeletableState()
		{
			this.AllServerChildrenCanBeDeleted = this.childrenAggregationSet.AllHaveServerVersionDeletableState(ItemVersionDeletableState.CanDelete);

			// Same precedence as the local side, applied to the server states.
			if (this.ownServerVersionDeletableState == ItemVersionDeletableState.Undetermined || this.childrenAggregationSet.AnyHasServerVersionDeletableState(ItemVersionDeletableState.Undetermined))
			{
				this.CalculatedServerVersionDeletableState = ItemVersionDeletableState.Undetermined;
			}
			else if (this.ownServerVersionDeletableState == ItemVersionDeletableState.CannotDelete || this.childrenAggregationSet.AnyHasServerVersionDeletableState(ItemVersionDeletableState.CannotDelete))
			{
				this.CalculatedServerVersionDeletableState = ItemVersionDeletableState.CannotDelete;
			}
			else
			{
				this.CalculatedServerVersionDeletableState = ItemVersionDeletableState.CanDelete;
			}
		}

		private void UpdateAllExistingChildrenHaveLocalVersionProtectedWithMarkForRecalculate()
		{
			// Snapshots the value so recalculation is marked only on a change.
			bool oldValue = this.allExistingChildrenHaveLocalVersionProtected;
			this.UpdateAllExistingChildrenHaveLocalVersionProtected();

			if (oldValue != this.allExistingChildrenHaveLocalVersionProtected)
			{
				this.MarkItemAndAncestorsForRecalculation();
			}
		}

		private void UpdateAllExistingChildrenHaveLocalVersionProtected()
		{
			this.AllExistingChildrenHaveLocalVersionProtected = this.childrenAggregationSet.AllExistingChildrenHaveLocalVersionProtected();
		}

		private void UpdateDoesAnyDescendantNeedSync()
		{
			// Relies on each child's NeedsSync already including its own descendants, so checking
			// direct children is enough.
			this.DoesAnyDescendantNeedSync = this.childrenAggregationSet.AnyHasNeedsSync();
		}

		private void UpdateAnyDescendantIsPendingForServerDeletion()
		{
			this.AnyDescendantIsPendingForServerDeletion = this.childrenAggregationSet.AnyDescendantHasIsPendingForServerDeletion();
		}

		private void UpdateAnyServerDescendantsHaveSyncDisabled()
		{
			// Reads the aggregate of server-existing descendants with sync explicitly disabled.
			// The All variant below uses the same source.
			this.AnyServerDescendantsHaveSyncDisabled = this.childrenAggregationSet.AnyServerExistingDescendantsIsSyncExplicitlyDisabled();
		}

		private void UpdateAllServerDescendantsHaveSyncDisabled()
		{
			this.AllServerDescendantsHaveSyncDisabled = this.childrenAggregationSet.AllServerExistingDescendantsIsSyncExplicitlyDisabled();
		}
		#endregion
	}
}
