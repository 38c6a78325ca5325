/*
 * Signals that aggregation has finished; it carries no data.
 */
#region Usings

using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public class AggregationFinishedEventArgs : ItemManagerEventArgs
    {
    }
}
