/*
 * Signals that items were added for syncing; it carries no data.
 */
namespace Sync.Desktop.Core.Items.Events
{
    public class ItemsForSyncingAddedEventArgs : ItemManagerEventArgs
    {
    }
}
