/*
 * Reports that an item was removed, carrying the removed item's DTO, which must not be null.
 */
#region Usings

using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Dto;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public class ItemRemovedEventArgs : ItemManagerEventArgs
    {
        #region Constructors

        public ItemRemovedEventArgs(ItemDto itemDto)
        {
            Guard.NotNull(itemDto, "itemDto");

            ItemDto = itemDto;
        }

        #endregion

        #region Properties

        public ItemDto ItemDto { get; private set; }

        #endregion
    }
}
