/*
 * An exception that appends the item's path or description to its message and keeps a path in
 * ItemPath, which is null when none is known.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    public class ItemException : Exception
    {
        public ItemException(string message) : base(message)
        {
        }

        /// <summary>
        /// For example, "Not found." with path /a becomes "Not found. Path: '/a'.".
        /// </summary>
        public ItemException(string message, Path itemPath) : base(itemPath != null ? string.Format("{0} Path: '{1}'.", message, itemPath) : message)
        {
            ItemPath = itemPath;
        }

        public ItemException(string message, IItem item) : base(item != null ? string.Format("{0} Item: {1}.", message, item) : message)
        {
            // Uses the item's server path; it is null when the item or its mapping is null.
            ItemPath = item?.PathMapping?.ServerPath;
        }

        public Path ItemPath { get; private set; }
    }
}
