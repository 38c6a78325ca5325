/*
 * Serves as the base for classes that assemble an ItemStateMachine, holding the name conflict and
 * item processing managers that subclasses use while building. It also supplies a shared helper
 * that clears the local mapping of an item and its descendants once syncing is off.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Impl.Services;

namespace Sync.Desktop.Core.Items.StateMachine
{
    internal abstract class ItemStateMachineBuilder<TItem> where TItem : class, IInternalItem
    {
        public abstract ItemStateMachine<TItem> BuildStateMachine();

        protected ItemStateMachineBuilder(NameConflictManager nameConflictManager, ItemProcessingManager itemProcessingManager)
        {
            this.NameConflictManager = nameConflictManager;
            this.ItemProcessingManager = itemProcessingManager;
        }

        protected ItemProcessingManager ItemProcessingManager { get; set; }
        protected NameConflictManager NameConflictManager { get; set; }

        /// <summary>
        /// Precondition: syncing must be disabled for the item, or this throws. Each item returned
        /// by GetItemWithDescendants for the downward direction has its local version marked not
        /// mapped and WasSynced cleared.
        /// </summary>
        protected static void UnmapUnsyncedItemLocally(IInternalItem item)
        {
            if (item.IsSyncEnabled)
            {
                throw new System.InvalidOperationException("Unsynced item has been expected");
            }

            foreach (var cItem in item.GetItemWithDescendants(TraversalDirection.Down))
            {
                cItem.MarkVersionAsNotMapped(ItemVersionType.Local);
                cItem.WasSynced = false;
            }
        }
    }
}
