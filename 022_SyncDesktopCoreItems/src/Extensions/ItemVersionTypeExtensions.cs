/*
 * Maps a server version type to local and a local one to server, so callers can find the other
 * side of an item.
 */
#region Usings

using System;
using Sync.Desktop.Core.Items;

#endregion

namespace Sync.Desktop.Core.Items.Extensions
{
    public static class ItemVersionTypeExtensions
    {
        #region Class Methods

        public static ItemVersionType GetOppositeType(this ItemVersionType type)
        {
            switch (type)
            {
                case ItemVersionType.Server:
                    return ItemVersionType.Local;
                case ItemVersionType.Local:
                    return ItemVersionType.Server;
                default:
                    // Any value other than Server or Local, such as an undefined cast number,
                    // throws rather than returning a default.
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        #endregion
    }
}
