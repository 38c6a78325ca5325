using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Engine.Impl.TaskAggregation {
    /// <summary>
    /// Info about deletion of item
    /// </summary>
    /// <remarks>
    /// Resulted from the items deletion rule, which ensures
    /// that given delete does not conflict with others
    /// </remarks>
    internal class ItemDeletionInfo {
        /// <summary>
        /// Initializes new instance
        /// </summary>
        /// <param name="itemToDelete">The itemToDelete</param>
        /// <param name="revision">Revision</param>
        public ItemDeletionInfo(ItemDto itemToDelete, long revision) {
            Guard.NotNull(itemToDelete, "itemToDelete");
            
            ItemToDelete = itemToDelete;
            Revision = revision;
        }

        /// <summary>
        /// The deleted item
        /// </summary>
        public ItemDto ItemToDelete { get; private set; }

        /// <summary>
        /// The revision
        /// </summary>
        public long Revision { get; private set; }
    }
}
