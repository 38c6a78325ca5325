using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    /// <summary>
    /// Drops the pending moves of a subtree that the server cannot carry out: a move from one file space into another.
    /// Both items then sync on their own (a delete on one side, a create on the other).
    /// </summary>
    internal class UnsupportedMoveConfigurationFix
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public void Apply(IInternalItem rootItem)
        {
            Guard.NotNull(rootItem, "rootItem");

            foreach (var fromItem in rootItem.GetItemWithDescendants(TraversalDirection.Down).Where(i => i.PendingMoveTo != null).ToList())
            {
                var toItem = fromItem.PendingMoveTo;
                if (fromItem.ContainingFileSpace == toItem.ContainingFileSpace)
                {
                    continue;
                }

                Logger.Debug("Dropping pending move from '{0}' to '{1}': it crosses file spaces.", fromItem.PathMapping, toItem.PathMapping);

                fromItem.PendingMoveTo = null;
                toItem.PendingMoveFrom = null;
                fromItem.MarkItemAndAncestorsForRecalculation();
                toItem.MarkItemAndAncestorsForRecalculation();
            }
        }
    }
}
