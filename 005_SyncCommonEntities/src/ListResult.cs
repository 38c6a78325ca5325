/*
 * Pairs a sequence of items with a separately supplied total count; the count is not derived from
 * the items, so the two can differ.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Contracts;

namespace Sync.Common.Entities
{
    public class ListResult<TItem>
    {
        public ListResult(IEnumerable<TItem> items, long totalItemCount)
        {
            Guard.NotNull(items, "items");
            Items = items;
            TotalItemCount = totalItemCount;
        }

        public IEnumerable<TItem> Items { get; private set; }

        public Int64 TotalItemCount { get; private set; }
    }
}
