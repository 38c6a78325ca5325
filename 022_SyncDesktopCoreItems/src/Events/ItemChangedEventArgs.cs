/*
 * Describes a change to one item for item manager subscribers: the item's DTO, which must not be
 * null, plus optional server event details that default to null.
 */
#region Usings

using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Dto;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public class ItemChangedEventArgs : ItemManagerEventArgs
    {
        #region Constructors

        public ItemChangedEventArgs(ItemDto item, List<ItemServerEventProperties> itemServerEventProperties = null)
        {
            Guard.NotNull(item, "item");

            ItemServerEventProperties = itemServerEventProperties;

            this.Item = item;
        }

        #endregion

        #region Properties

        public ItemDto Item { get; private set; }

        public List<ItemServerEventProperties> ItemServerEventProperties { get; private set; }

        #endregion

        public override string ToString()
        {
            // A List prints as its type name in string.Format, so the server properties show as
            // the collection type, not their entries; a null list prints as empty text.
            return string.Format("Item: {0}, ItemServerEventProperties: {1}", Item, ItemServerEventProperties);
        }
    }
}
