/*
 * Holds a fixed set of attributes describing one item state: the state itself, whether it is final
 * or an activity state, and optional flags and deletion-related values that may be absent. Every
 * property is assigned only by the constructor, so an instance does not change after it is
 * created.
 */
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.StateMachine
{
    internal class ItemStateDetails
    {
        /// <summary>
        /// Each nullable argument is stored as given, so null stays an absent value rather than
        /// becoming false or a default enum member.
        /// </summary>
        public ItemStateDetails(ItemState itemState, bool isFinal, bool isActivityState,
            bool? needSync, bool? wasSynced, bool? notifyLinkedFolderShouldBeUnlinked,
            ItemVersionDeletableState? localVersionDeletableState,
            ItemVersionDeletableState? serverVersionDeletableState,
            VersionProtectedFromDeletion? versionProtectedFromDeletion)
        {
            ItemState = itemState;
            IsFinal = isFinal;
            IsActivityState = isActivityState;
            NeedSync = needSync;
            WasSynced = wasSynced;
            NotifyLinkedFolderShouldBeUnlinked = notifyLinkedFolderShouldBeUnlinked;
            LocalVersionDeletableState = localVersionDeletableState;
            ServerVersionDeletableState = serverVersionDeletableState;
            VersionProtectedFromDeletion = versionProtectedFromDeletion;
        }

        public bool IsFinal { get; private set; }
        public bool IsActivityState { get; private set; }
        public bool? NeedSync { get; private set; }
        public bool? WasSynced { get; private set; }
        public bool? NotifyLinkedFolderShouldBeUnlinked { get; private set; }
        public ItemVersionDeletableState? LocalVersionDeletableState { get; private set; }
        public ItemVersionDeletableState? ServerVersionDeletableState { get; private set; }
        public VersionProtectedFromDeletion? VersionProtectedFromDeletion { get; private set; }
        public ItemState ItemState { get; private set; }
    }
}
