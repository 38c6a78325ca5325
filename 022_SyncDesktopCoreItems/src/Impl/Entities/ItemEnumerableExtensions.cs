/*
 * Applies an item query to internal items: keeps those the query matches and caps the result at
 * the query's MaxItems when one is set.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Sync.Desktop.Core.Items.Queries;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
    internal static class ItemEnumerableExtensions
    {
        public static IEnumerable<IInternalItem> Filter<T>(this IEnumerable<IInternalItem> items, IItemQueryWithOptions<T> query)
            where T : class, IItem
        {
            IEnumerable<IInternalItem> queryResult = items.Where(query.Matches);

            // The cap counts matching items only, and evaluation stays deferred.
            return query.MaxItems.HasValue ? queryResult.Take(query.MaxItems.Value) : queryResult;
        }
    }
}
