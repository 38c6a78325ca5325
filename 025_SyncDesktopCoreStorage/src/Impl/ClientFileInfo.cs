/*
 * Holds a file's client state together with its server version info in an immutable pair, where
 * the Copy methods return a new pair instead of changing the current one. The static helper
 * derives statuses: it picks the status that coeditors are sent from the editor and item-manager
 * states, maps editor file states to editor client statuses, and builds an item-manager state from
 * an item DTO. Only an uploading or pending-upload item gets a status; every other item gets null.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Application.Entities;
using System;
using Sync.Common.Entities.ExplicitPermissions;

namespace Sync.Desktop.Core.Storage.Impl
{
    internal class ClientFileInfo
    {
        public ClientFileInfo(ClientFileStateInfo fileStateInfo, ClientFileVersionsInfo fileVersionsInfo)
        {
            // Both halves are required, so each Copy method can carry the unchanged half over
            // without a check.
            Guard.NotNull(fileStateInfo, "fileStateInfo");
            Guard.NotNull(fileVersionsInfo, "fileVersionsInfo");

            this.FileStateInfo = fileStateInfo;
            this.FileVersionsInfo = fileVersionsInfo;
        }

        public ClientFileStateInfo FileStateInfo { get; }
        public ClientFileVersionsInfo FileVersionsInfo { get; }

        /// <summary>
        /// The new instance shares the same ClientFileStateInfo object, which has settable
        /// properties, so later changes to that state show through both the old and the new
        /// instance.
        /// </summary>
        public ClientFileInfo CopyWithNewFileVersionsInfo(ClientFileVersionsInfo fileVersionsInfo)
        {
            return new ClientFileInfo(this.FileStateInfo, fileVersionsInfo);
        }

        public ClientFileInfo CopyWithNewFileStateInfo(ClientFileStateInfo fileStateInfo)
        {
            return new ClientFileInfo(fileStateInfo, this.FileVersionsInfo);
        }
    }

    internal static class ClientFileInfoHelper
    {
        /// <summary>
        /// Calculates the ClientFileStatus that should be used by coeditors.
        /// </summary>
        /// <param name="source"></param>
        /// <remarks>
        /// * If Editor client is in Editing state, then that state should be used.
        /// * If Item manager is Uploading, status should be Uploading.
        /// * If Item manager is Pending upload, status should be PendingUpload.
        /// * Otherwise, Editor state should be used.
        /// </remarks>
        internal static ClientFileStatus? GetStateToSend(ClientFileStateInfo source)
        {
            // Editing outranks any item-manager status, so a file that is being edited while it
            // uploads is reported as Editing.
            if (source.EditorFileState.State == EditorClientFileStatus.Editing)
            {
                return source.EditorFileState.State.ToClientFileStatus();
            }
            // A null status means ConvertItemState saw neither Uploading nor PendingUpload, so
            // control falls through to the editor state.
            if (source.ItemManagerFileState.Status != null)
            {
                if (source.ItemManagerFileState.Status == ItemManagerClientFileStatus.Uploading)
                {
                    return ClientFileStatus.Uploading;
                }
                if (source.ItemManagerFileState.Status == ItemManagerClientFileStatus.PendingUpload)
                {
                    return ClientFileStatus.PendingUpload;
                }
            }

            // A freshly built ClientFileStateInfo has a null editor state, and the nullable
            // extension turns that into null, so in that case no status is returned.
            return source.EditorFileState.State.ToClientFileStatus();
        }

        internal static EditorClientFileStatus ConvertFileState(EditorFileState state)
        {
            switch (state)
            {
                case EditorFileState.Editing:
                    return EditorClientFileStatus.Editing;
                case EditorFileState.Reading:
                    return EditorClientFileStatus.Reading;
                case EditorFileState.Closed:
                    return EditorClientFileStatus.Closed;
                default:
                    // Any other value, including an undefined cast, throws instead of being mapped
                    // to a default.
                    throw new ArgumentException("Invalid editor file state");
            }
        }

        internal static ItemManagerClientFileState ConvertItemState(ItemDto source)
        {
            // Status stays null for every item state except the two below, and GetStateToSend
            // treats null as "use the editor state".
            ItemManagerClientFileStatus? status = null;

            if (source.State == ItemState.Uploading)
            {
                status = ItemManagerClientFileStatus.Uploading;
            }

            if (source.State == ItemState.PendingUpload)
            {
                status = ItemManagerClientFileStatus.PendingUpload;
            }

            // The permission level, item state and local version state are copied whether or not a
            // status was set.
            return new ItemManagerClientFileState
            {
                PermissionLevel = source.PermissionLevel,
                ItemState = source.State,
                ItemLocalVersionState = source.LocalVersionBase.State,
                Status = status,
            };
        }
    }
}
