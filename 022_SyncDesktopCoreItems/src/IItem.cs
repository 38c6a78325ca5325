using System;
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items
{
    public interface IItem
    {
        /// <summary>The unique ID of this item on the server and local file system.</summary>
        Guid ID { get; }

        /// <summary>Gets the parent folder of this item, which is much safer than navigating through <see cref="ServerPath"/> and <see cref="LocalPath"/>.</summary>
        IFolder ParentFolder { get; }

        /// <summary>The mapping of file names and file space prefix for the server path.</summary>
        PathMapping PathMapping { get; }

        /// <summary>Item's path on server.</summary>
        ServerPath ServerPath { get; }

        /// <summary>Item's path on local drive.</summary>
        LocalPath LocalPath { get; }

        /// <summary>Latest state of this item on the server (or the last known one) if this item is known to the server, you can check with <See cref="IItem.IsSynced"/>.</summary>
        IItemVersion ServerVersion { get; }

        /// <summary>Latest state of this item on the local machine.</summary>
        IItemVersion LocalVersion { get; }

        /// <summary>If this object has an unsupported server path, this represents the closest server path point that was processed (the file space). Please never show this path in the user interface but it provides enough information to have an appropriate action applied to the parent if the user wants us to do so.</summary>
        /// <remarks>For objects that are not connected to the hierarchy, this may be null.</remarks>
        ServerPath ServerFileSpacePath { get; }

        /// <summary>The permission level an object has.</summary>
        PermissionLevel PermissionLevel { get; }

        /// <summary>Indicates whether this item has an unsupported server path. If this value is true, the container information is available in the ServerFileSpacePath.</summary>
        bool HasUnsupportedServerPath { get; }

        /// <summary>Indicates whether this item is owned by the current user.</summary>
        bool IsOwnedByCurrentUser { get; }

        /// <summary>Indicates whether this item is owned and shared with others under any circumstance or not.</summary>
        bool IsOwnedAndSharedInternallyByCurrentUser { get; }

        /// <summary>Indicates whether this item is shared with the current user.</summary>
        bool IsSharedWithCurrentUser { get; }

        /// <summary>Indicates whether the current user has any permissions for this item.</summary>
        bool HasAnyPermissions { get; }

        /// <summary>Gets or sets whether this item should be automatically synced if sync is possible.</summary>
        bool IsSyncEnabled { get; set; }

        /// <summary>Gets the state of the item on this computer. That means both the version on the server and the one on the local computer are in sync with each other. If <See cref="ItemActivityHandler"/> marks the item status as outdated, this can return false!</summary>
        /// <remarks>Please note that this property also depends on the ItemActivityHandler and can change when <See cref="ItemActivityType.SyncCheck" /> reveals the item is outdated</remarks>
        bool IsSynced { get; }

        bool DoesMatchPolicy { get; set; }

        /// <summary><See cref="IItem.IsSynced" /> was true at least once. Used to distinguish deleted items (<See cref="IItem.WasSynced" />: true, <See cref="IItem.IsSynced" />: false) from item that never existed on this machine (<See cref="IItem.WasSynced" />: false, <See cref="IItem.IsSynced" />: false)</summary>
        /// <remarks>Please note that this property also depends on the ItemActivityHandler and can change when <See cref="ItemActivityType.SyncCheck" /> reveals the item is outdated</remarks>
        bool WasSynced { get; }

        /// <summary>Gets whether this item is outdated.</summary>
        bool NeedsSync { get; }

        /// <summary>Gets whether activities are currently being executed for this item.</summary>
        bool IsInProcess { get; }

        /// <summary>Returns whether or not any ancestor item is in process</summary>
        bool IsAnyAncestorInProcess { get; }

        /// <summary>Gets whether the local version that is known to this computer exists and is outdated.</summary>
        bool ShouldDeleteLocalVersion { get; }

        /// <summary>Current ItemState</summary>
        ItemState State { get; }

        /// <summary> Enumerates through permissions known to the service. This may not be necessarily updated.</summary>
        IEnumerable<Permission> Permissions { get; }

        /// <summary>Gets the version object of the given type for the item.</summary>
        IItemVersion GetVersion(ItemVersionType versionType);
    }
}
