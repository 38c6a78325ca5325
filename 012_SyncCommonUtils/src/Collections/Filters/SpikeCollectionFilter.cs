namespace Sync.Common.Utils.Collections.Filters
{
    using System.Collections.Generic;
    using System.Linq;
    using Sync.Common.Contracts;

    /// <summary>
    ///     Drops spikes from a collection: the given number of the smallest and of the largest values.
    ///     A collection too small to keep anything after that is returned as it is.
    /// </summary>
    /// <typeparam name="T">Type of the values; ordered by their default comparer.</typeparam>
    public class SpikeCollectionFilter<T> : ICollectionFilter<T>
    {
        private readonly int spikesToFilter;

        public SpikeCollectionFilter(int spikesToFilter)
        {
            Guard.Requires(spikesToFilter >= 0, "spikesToFilter");

            this.spikesToFilter = spikesToFilter;
        }

        public IEnumerable<T> Filter(IEnumerable<T> collection)
        {
            var ordered = collection.OrderBy(x => x).ToList();
            if (ordered.Count <= 2 * this.spikesToFilter)
            {
                return ordered;
            }

            return ordered.Skip(this.spikesToFilter).Take(ordered.Count - 2 * this.spikesToFilter);
        }
    }
}
