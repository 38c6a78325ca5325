/*
 * Defines the abstract snapshot of an item that the item manager hands out: flags, paths, sharing
 * details and sync state, plus a server and a local version that subclasses supply through two
 * abstract properties. GetVersion picks one of those two versions by version type. Equality
 * compares ID, path mapping, state, file space path, NeedsSync and IsInProcess, while the hash
 * uses only ID. So two snapshots of one item taken at different times hash alike but compare equal
 * only while those fields still match.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items.Dto
{
	/// <summary>Base class for items' DTO classes: a snapshot of an item taken under the item manager's lock.</summary>
    public abstract class ItemDto
    {
        public Guid ID { get; set; }
        public PathMapping PathMapping { get; set; }
        public bool HasUnsupportedServerPath { get; set; }
        public bool IsInProcess { get; set; }
        public bool IsSynced { get; set; }
        public bool WasSynced { get; set; }
        public bool NeedsSync { get; set; }
        public bool IsOwnedByCurrentUser { get; set; }
        public bool IsOwnedAndSharedInternallyByCurrentUser { get; set; }
        public bool IsSharedWithCurrentUser { get; set; }
        public Guid FileSpaceID { get; set; }
        public ServerPath ServerFileSpacePath { get; set; }
        public PermissionLevel PermissionLevel { get; set; }
        public bool IsSyncExplicitlyDisabled { get; set; }
        public ItemState State { get; set; }
        public bool IsSyncEnabled { get; set; }
        public bool IsFollowed { get; set; }
        public bool HasIsFollowedTag { get; set; }
        public bool IsIgnored { get; set; }
        public bool DoesMatchPolicy { get; set; }
        public ItemActivityHandlerDto Activity { get; set; }
        public ServerPath EffectiveServerPath { get; set; }
        public PathMapping PendingMoveFrom { get; set; }
        public PathMapping PendingMoveTo { get; set; }
        public Guid? PendingMoveToItemID { get; set; }
        public long? ServerRevision { get; set; }
        public Permission[] Permissions { get; set; }

        public abstract IItemVersionDto ServerVersionBase { get; }

        public abstract IItemVersionDto LocalVersionBase { get; }

        public abstract FileSystemEntryType GetFileSystemEntryType();

        public IItemVersionDto GetVersion(ItemVersionType versionType)
        {
            // Any version type other than Server, including an undefined enum value, yields the
            // local version.
            return versionType == ItemVersionType.Server ? ServerVersionBase : LocalVersionBase;
        }

        public override bool Equals(object obj)
        {
            // A non-ItemDto argument becomes null through the as cast, so the protected overload
            // returns false.
            return Equals(obj as ItemDto);
        }

        public override int GetHashCode()
        {
            // Hashing only ID stays consistent with Equals, because equal DTOs always share an ID.
            return ID.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Type: {0}, ID: {1}, PathMapping: {2}, ServerFileSpacePath: {3}", GetType().Name, ID, PathMapping, ServerFileSpacePath);
        }

        protected bool Equals(ItemDto other)
        {
            // PathMapping goes through its == operator and ServerFileSpacePath through static
            // Equals, which treats two nulls as equal. The versions, permissions and most flags
            // take no part in equality.
            return other != null && ID == other.ID && PathMapping == other.PathMapping && State == other.State
                && Equals(ServerFileSpacePath, other.ServerFileSpacePath) && NeedsSync == other.NeedsSync && IsInProcess == other.IsInProcess;
        }
    }
}
