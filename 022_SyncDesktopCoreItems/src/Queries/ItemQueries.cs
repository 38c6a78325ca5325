/*
 * Builds item queries through a fluent builder. Where adds predicates, and Build returns a query
 * that matches an item only if all of them hold. WithOptions returns the same builder through its
 * options interface; Limit, Traverse, Depth and the path setters store values on a holder query,
 * and the explicit Build copies them into a new query. Each Query copies its conditions into an
 * array, so later Where calls do not change queries already built. CombineWith adds other queries
 * as predicates and keeps this query's options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Queries
{
    /// <summary>Builds item queries: a set of conditions on items, and the options of the walk over the item tree.</summary>
    public static class ItemQueries
    {
        public static IItemQueryBuilder<IItem> Create()
        {
            // The untyped form is the same as Create<IItem>.
            return Create<IItem>();
        }

        public static IItemQueryBuilder<T> Create<T>() where T : class, IItem
        {
            return new Builder<T>();
        }

        private sealed class Builder<T> : IItemQueryBuilder<T>, IItemQueryWithOptionsBuilder<T> where T : class, IItem
        {
            private readonly List<Predicate<T>> conditions = new List<Predicate<T>>();
            /// <summary>
            /// Serves only to store option values; its empty condition list is never evaluated.
            /// </summary>
            private readonly Query<T> options = new Query<T>(new Predicate<T>[0]);

            public IItemQueryBuilder<T> Where(Predicate<T> condition)
            {
                conditions.Add(condition);
                return this;
            }

            public IItemQuery<T> Build()
            {
                // A query built here has all options null.
                return new Query<T>(conditions);
            }

            public IItemQueryWithOptionsBuilder<T> WithOptions()
            {
                return this;
            }

            public IItemQueryWithOptions<T> BuildWithDefaultOptions()
            {
                // Returns the options interface but copies none of the values set on the builder,
                // so every option is null.
                return new Query<T>(conditions);
            }

            public IItemQueryWithOptionsBuilder<T> Limit(int maxItems)
            {
                // Each setter keeps the last value given; there is no range check, so zero or a
                // negative number is stored as is.
                options.MaxItems = maxItems;
                return this;
            }

            public IItemQueryWithOptionsBuilder<T> Traverse(TraversalDirection direction)
            {
                options.TraversalDirection = direction;
                return this;
            }

            public IItemQueryWithOptionsBuilder<T> Depth(int depth)
            {
                options.Depth = depth;
                return this;
            }

            public IItemQueryWithOptionsBuilder<T> FileSpacePath(ServerPath fileSpacePath)
            {
                options.FileSpacePath = fileSpacePath;
                return this;
            }

            public IItemQueryWithOptionsBuilder<T> BaseFolderPath(Path baseFolderPath)
            {
                options.BaseFolderPath = baseFolderPath;
                return this;
            }

            IItemQueryWithOptions<T> IItemQueryWithOptionsBuilder<T>.Build()
            {
                // Copying into a fresh query leaves the builder's holder free for later calls.
                return new Query<T>(conditions)
                {
                    MaxItems = options.MaxItems,
                    TraversalDirection = options.TraversalDirection,
                    Depth = options.Depth,
                    FileSpacePath = options.FileSpacePath,
                    BaseFolderPath = options.BaseFolderPath
                };
            }
        }

        private sealed class Query<T> : IItemQueryWithOptions<T> where T : class, IItem
        {
            private readonly Predicate<T>[] conditions;

            public Query(IEnumerable<Predicate<T>> conditions)
            {
                // Copying to an array detaches the query from the builder's list.
                this.conditions = conditions.ToArray();
            }

            public int? MaxItems { get; set; }
            public TraversalDirection? TraversalDirection { get; set; }
            public int? Depth { get; set; }
            public ServerPath FileSpacePath { get; set; }
            public Path BaseFolderPath { get; set; }

            public bool Matches(IItem item)
            {
                var typedItem = item as T;
                // An item that is not a T fails the match instead of throwing.
                return typedItem != null && Matches(typedItem);
            }

            public bool Matches(T item)
            {
                // All over an empty array is true, so a query with no conditions matches every T.
                return conditions.All(condition => condition(item));
            }

            public IItemQueryWithOptions<T> CombineWith(params IItemQuery<T>[] otherQueries)
            {
                // Each other query becomes one predicate, so its own conditions still apply; its
                // options are dropped.
                var combined = conditions.Concat(otherQueries.Select(q => (Predicate<T>)q.Matches));
                // The constructor's ToArray evaluates the lazy Concat at once.
                return new Query<T>(combined)
                {
                    MaxItems = MaxItems,
                    TraversalDirection = TraversalDirection,
                    Depth = Depth,
                    FileSpacePath = FileSpacePath,
                    BaseFolderPath = BaseFolderPath
                };
            }
        }
    }
}
