/*
 * One page of items plus the overall match count; TotalItemCount is stored independently and never
 * compared with how many items Items holds.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;

namespace Sync.Common.Entities.Paging
{
    public class QueryResults<TItem>
    {
        public QueryResults(IEnumerable<TItem> items, int totalItemCount)
        {
            Guard.NotNull(items, "items");

            Items = items;
            TotalItemCount = totalItemCount;
        }

        public IEnumerable<TItem> Items { get; private set; }
        public int TotalItemCount { get; private set; }
    }
}
