/*
 * Groups a file's nullable item-manager status, permission level, item state and local version
 * state into one mutable record; a null status means neither uploading nor pending upload.
 */
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Storage.Impl
{
    internal class ItemManagerClientFileState
    {
        public ItemManagerClientFileStatus? Status { get; set; }

        public PermissionLevel PermissionLevel { get; set; }
        
        public ItemState ItemState { get; set; }

        public ItemVersionState ItemLocalVersionState { get; set; }
    }
}
