namespace Sync.Desktop.Core.Engine.Impl.TaskAggregation {
    using Sync.Common.Contracts;
    using Sync.Desktop.Core.Items.Dto;
    using System.Collections.Generic;

    /// <summary>
    /// A <see cref="IComparer{T}"/> for <see cref="ItemDto"/>'s
    /// organizing them according to servers paths (no. segments, then by segments value)
    /// </summary>
    internal class ItemBySegmentsCountThenPathComparer : IComparer<ItemDto> {
        /// <summary>
        /// Compares given objects according to ServerPath segments count,
        /// from the smallest to the highest,
        /// and segment value's as strings
        /// </summary>
        public int Compare(ItemDto x, ItemDto y) {
            Guard.NotNull(x, "x");
            Guard.NotNull(y, "y");

            if(x.PathMapping.ServerPath.Length != y.PathMapping.ServerPath.Length)
                return x.PathMapping.ServerPath.Length.CompareTo(y.PathMapping.ServerPath.Length);

            return x.PathMapping.ServerPath.ToString().CompareTo(y.PathMapping.ServerPath.ToString());
        }
    }
}
