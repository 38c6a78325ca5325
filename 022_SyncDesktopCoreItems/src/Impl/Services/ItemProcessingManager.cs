/*
 * Keeps two indexes in step: the items waiting in each state, and the state each item is filed
 * under, so an item sits in at most one state queue. CalculateItemProcessingState takes the item
 * out of its old queue through the reverse index, then files it again only if its new state is an
 * activity or transfer state. The read methods return copies or filtered projections, which is why
 * the two kinds of state share one structure but are reported apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    /// <summary>
    /// Queues of the items waiting in an activity state (for the engine rules) or in a transfer state, by state.
    /// The state machine calls <see cref="CalculateItemProcessingState"/> each time an item settles in a state.
    /// </summary>
    internal class ItemProcessingManager
    {
        private readonly Dictionary<ItemState, Dictionary<Guid, IInternalItem>> itemsByState = new Dictionary<ItemState, Dictionary<Guid, IInternalItem>>();
        private readonly Dictionary<Guid, ItemState> stateByItem = new Dictionary<Guid, ItemState>();

        public void CalculateItemProcessingState(IInternalItem item)
        {
            Guard.NotNull(item, "item");

            // Removing first keeps an item from being left in its old queue when it moves from one
            // processing state to another, or to a state that needs no processing.
            RemoveItem(item.ID);

            var attribute = ItemStateHelper.GetAttributesOfItemState(item.State);
            if (attribute.IsActivityState || attribute.IsTransferState)
            {
                Dictionary<Guid, IInternalItem> items;
                if (!itemsByState.TryGetValue(item.State, out items))
                {
                    items = new Dictionary<Guid, IInternalItem>();
                    itemsByState.Add(item.State, items);
                }

                items[item.ID] = item;
                stateByItem[item.ID] = item.State;
            }
        }

        public void RemoveItem(Guid itemID)
        {
            ItemState state;
            if (stateByItem.TryGetValue(itemID, out state))
            {
                stateByItem.Remove(itemID);
                // Emptied per-state queues are kept, not deleted, which is why GetStatesToProcess
                // checks Count > 0.
                itemsByState[state].Remove(itemID);
            }
        }

        public IEnumerable<IInternalItem> GetItemsToProcess(ItemState itemState)
        {
            Dictionary<Guid, IInternalItem> items;
            // ToList hands back a snapshot, so callers can recalculate item states while
            // enumerating without changing the dictionary underneath.
            return itemsByState.TryGetValue(itemState, out items) ? items.Values.ToList() : new List<IInternalItem>();
        }

        public ItemState[] GetStatesToProcess()
        {
            // Only non-empty queues of activity states are reported; transfer states are left out
            // even when they hold items.
            return itemsByState
                .Where(pair => pair.Value.Count > 0 && ItemStateHelper.GetAttributesOfItemState(pair.Key).IsActivityState)
                .Select(pair => pair.Key)
                .ToArray();
        }

        public IEnumerable<IInternalItem> GetItemsInTransferStates()
        {
            // Empty transfer queues add nothing to SelectMany, so no count check is needed here.
            return itemsByState
                .Where(pair => ItemStateHelper.GetAttributesOfItemState(pair.Key).IsTransferState)
                .SelectMany(pair => pair.Value.Values)
                .ToList();
        }
    }
}
