/*
 * Models a folder shared with the current user and linked into their tree: a file space root whose
 * name and effective server path come from a separate link path. Ownership flags are fixed as not
 * owned and shared with the user, and the permission level is read from the current user's
 * permission entry. Once the server version no longer exists, the folder counts as unlinked and
 * its server metadata can't be set. Permission changes and server metadata changes spread to
 * descendants, which are marked dirty or marked for recalculation.
 */
using System;
using System.Linq;
using Sync.Common.Entities.Permissions;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Impl.Services;
using Sync.Desktop.Core.Items.Queries;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal class LinkedFolder : FileSpace, IInternalLinkedFolder
    {
        #region Fields

        /// <summary>
        /// Last value passed to NotifyChildrenLinkedFolderShouldBeUnlinked; it lets repeated calls
        /// with the same value skip the walk over children.
        /// </summary>
        private bool shouldLinkedFolderBeUnlinked;

        #endregion

        #region Constructors

        public LinkedFolder(Guid id, PathMapping pathMapping, bool hasUnsupportedServerPath, GuidIdentity currentUserID, ServerPath linkPath, IInternalFolder parentFolder, ItemStateProvider itemStateProvider)
            : base(id, pathMapping, hasUnsupportedServerPath, currentUserID, parentFolder, itemStateProvider)
        {
            Guard.NotNull(linkPath, nameof(linkPath));

            LinkPath = linkPath;
            // parentFolder is dereferenced here without a guard, so a null parent throws. The
            // effective path is the parent's effective path with the link's name appended, not the
            // mapped server path.
            EffectiveServerPath = parentFolder.EffectiveServerPath.Append(LinkPath.Name);
        }

        #endregion

        #region Properties

        public ServerPath LinkPath { get; private set; }

        /// <summary>
        /// Determines whether the item is owned by the current user.
        /// </summary>
        public override bool IsOwnedByCurrentUser
        {
            get { return false; }
        }

        /// <summary>
        /// Determines whether the item is owned and internally shared by the current user.
        /// </summary>
        public override bool IsOwnedAndSharedInternallyByCurrentUser
        {
            get { return false; }
        }
        
        /// <summary>
        /// Determines whether the item is shared with the current user.
        /// </summary>
        public override bool IsSharedWithCurrentUser
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the permission level of the current user.
        /// </summary>
        /// <remarks>
        /// The value will be <see cref="PermissionLevel.ReadOnly"/> if no permission is available.
        /// </remarks>
        public override PermissionLevel PermissionLevel
        {
            get
            {
                // The first entry whose identity equals CurrentUserID is used; with no match,
                // ReadOnly is returned.
                Permission permission = Permissions.FirstOrDefault(p => p.Identity == CurrentUserID);
                if (permission == null)
                {
                    return PermissionLevel.ReadOnly;
                }

                return permission.PermissionLevel;
            }
        }

        public bool IsUnlinked
        {
            get { return ServerVersion.State == ItemVersionState.DoesNotExist; }
        }

        public override bool ShouldDeleteLocalVersion
        {
            // Local deletion needs one of the two states and also needs every local child to be
            // deletable.
            get { return (State == StateMachine.ItemState.ShouldDeleteLocally || State == StateMachine.ItemState.ShouldUnmap) && AllLocalChildrenCanBeDeleted; }
        }

        protected override string EffectiveName
        {
            get { return LinkPath.Name; }
        }

        #endregion

        #region Methods

        public override void SetVersionMetadata(ItemVersionType versionType, FolderMetadata newMetadata)
        {
            // Server metadata can't change once the server version is DoesNotExist; other version
            // types still pass through.
            if (versionType == ItemVersionType.ServerVersion && IsUnlinked)
            {
                throw new ItemException($"Folder is unlinked.", this);
            }

            base.SetVersionMetadata(versionType, newMetadata);
        }

        public void NotifyChildrenLinkedFolderShouldBeUnlinked(bool shouldBeUnlinked)
        {
            if (shouldLinkedFolderBeUnlinked != shouldBeUnlinked)
            {
                shouldLinkedFolderBeUnlinked = shouldBeUnlinked;

                // This loop sets the flag on direct children only.
                foreach (IInternalItem child in Children)
                {
                    child.HasAncestorLinkedFolderBeingUnlinked = shouldBeUnlinked;
                }
            }
        }

        public override void LoadFromDto(ItemDto itemDto)
        {
            FolderDto folderDto = (FolderDto)itemDto;
            base.LoadFromDto(folderDto);
            LinkPath = folderDto.LinkPath;
            UpdateIsFollowed();
        }

        public override string ToString()
        {
            return $"{base.ToString()}, {nameof(LinkPath)}: {LinkPath}";
        }

        protected override void CopyToDto(FolderDto target)
        {
            base.CopyToDto(target);
            target.LinkPath = LinkPath;
        }

        protected override void AfterPermissionSetOrRemoved()
        {
            base.AfterPermissionSetOrRemoved();

            // Every descendant below this folder is marked dirty after a permission change, not
            // just the folder itself.
            this.GetDescendants(TraversalDirection.Down).ForEach(item => item.MarkDirty());
        }

        protected override void AfterVersionMetadataSet(ItemVersionType versionType)
        {
            // Only server version changes touch the items found by the upward traversal; every
            // version type then marks this item and its ancestors for recalculation.
            if (versionType == ItemVersionType.ServerVersion)
            {
                this.GetDescendants(TraversalDirection.Up).ForEach(item => item.MarkForRecalculation());
            }

            MarkItemAndAncestorsForRecalculation();
        }

        #endregion
    }
}
