/*
 * Defines an exception that records the path of an item. Both constructors pass a message and the
 * Path on to ItemException.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    public class ItemNotFoundException : ItemException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemNotFoundException"/> class.
        /// </summary>
        /// <param name="message">A message.</param>
        /// <param name="itemPath">Path of the item.</param>
        public ItemNotFoundException(string message, Path itemPath) : base(message, itemPath)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ItemNotFoundException"/> class.
        /// </summary>
        /// <param name="itemPath">Path of the item.</param>
        public ItemNotFoundException(Path itemPath) : base("Item not found", itemPath)
        {
        }
    }
}
