/*
 * Empty abstract base that the item, mapping, activity and invitation event argument types here
 * derive from.
 */
#region Usings

using System;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public abstract class ItemManagerEventArgs : EventArgs
    {
    }
}
