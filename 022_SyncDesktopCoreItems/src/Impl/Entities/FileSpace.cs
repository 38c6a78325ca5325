/*
 * Base for folders that are the root of their own file space: the folder's own ID is used as the
 * file space ID, the server file space path is its mapped server path, and it carries an optional
 * server revision. SetServerRevision and ClearServerRevision change the revision and mark the item
 * dirty. LoadFromDto and CopyToDto move the revision to and from FolderDto.FileSpaceServerRevision
 * alongside the base folder fields.
 */
using System;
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
    /// <summary>
    /// Represents a base class for folders that belong to a file space.
    /// </summary>
    internal abstract class FileSpace : Folder, IFileSpace
    {
        #region Constructors

        protected FileSpace(Guid id, PathMapping pathMapping, bool hasUnsupportedServerPath, GuidIdentity currentUserID, IInternalFolder parentFolder, ItemStateProvider itemStateProvider)
            : base(id, pathMapping, hasUnsupportedServerPath, currentUserID, parentFolder, null, itemStateProvider)
        {
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Gets the server revision.
        /// </summary>
        /// <remarks>
        /// This field is only valid for file space root folders.
        /// </remarks>
        public long? ServerRevision { get; private set; }

        /// <summary>
        /// False until a revision is set through SetServerRevision or loaded from a DTO, and false
        /// again after ClearServerRevision.
        /// </summary>
        public bool HasServerRevision { get { return ServerRevision.HasValue; } }

        public override ServerPath ServerFileSpacePath
        {
            get { return PathMapping.ServerPath; }
        }

        public override bool HasUnconfirmedServerRevision
        {
            get { return false; }
        }

        /// <summary>
        /// The root is its own file space, so its own ID identifies that file space.
        /// </summary>
        protected override Guid FileSpaceID
        {
            get { return ID; }
        }

        #endregion

        #region Methods
        
        public void SetServerRevision(long newRevision)
        {
            Guard.Requires(newRevision > 0, nameof(newRevision));

            // Revisions may stay equal but may not go back: with 5 stored, 5 is accepted and 4
            // throws RevisionException; with nothing stored, any positive value is taken.
            if (ServerRevision.HasValue)
            {
                if (newRevision < ServerRevision.Value)
                {
                    throw new RevisionException("New server revision is less than the old one.");
                }
            }
            ServerRevision = newRevision;
            MarkDirty();
        }

        public void ClearServerRevision()
        {
            ServerRevision = null;
            MarkDirty();
        }

        public override void LoadFromDto(ItemDto itemDto)
        {
            FolderDto folderDto = (FolderDto)itemDto;
            base.LoadFromDto(folderDto);
            // The DTO value is taken as is, null included, without the positive or non-decreasing
            // checks and without marking the item dirty.
            ServerRevision = folderDto.FileSpaceServerRevision;
        }

        public override string ToString()
        {
            return $"{base.ToString()}, FileSpaceServerRevision: {ServerRevision}";
        }

        protected override void CopyToDto(FolderDto target)
        {
            base.CopyToDto(target);
            target.FileSpaceServerRevision = ServerRevision;
        }
        
        #endregion
    }
}
