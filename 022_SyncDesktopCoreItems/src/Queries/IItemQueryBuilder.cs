/*
 * Fluent item query building: Where chains predicates, then Build gives a plain query and
 * BuildWithDefaultOptions a query with options, while WithOptions moves to a second builder that
 * sets limit, traversal direction, depth and paths before its own Build.
 */
namespace Sync.Desktop.Core.Items.Queries
{
    using System;

    public interface IItemQueryBuilder<T> where T : class, IItem
    {
        IItemQueryBuilder<T> Where(Predicate<T> condition);

        IItemQuery<T> Build();

        IItemQueryWithOptionsBuilder<T> WithOptions();

        IItemQueryWithOptions<T> BuildWithDefaultOptions();
    }

    /// <summary>
    /// Each setter returns this builder, so options chain in any order before Build.
    /// </summary>
    public interface IItemQueryWithOptionsBuilder<T> where T : class, IItem
    {
        IItemQueryWithOptionsBuilder<T> Limit(int maxItems);

        IItemQueryWithOptionsBuilder<T> Traverse(TraversalDirection direction);

        IItemQueryWithOptionsBuilder<T> Depth(int depth);

        IItemQueryWithOptionsBuilder<T> FileSpacePath(Sync.Common.Entities.FileSystem.ServerPath fileSpacePath);

        IItemQueryWithOptionsBuilder<T> BaseFolderPath(Sync.Common.Entities.FileSystem.Path baseFolderPath);

        IItemQueryWithOptions<T> Build();
    }

    [Sync.Common.Utils.Attributes.Immutable]
    public interface IItemQueryWithOptions<T> : IItemQuery<T> where T : class, IItem
    {
        /// <summary>
        /// Each option is nullable, so a built query can carry no value for any of them.
        /// </summary>
        int? MaxItems { get; }
        TraversalDirection? TraversalDirection { get; }
        int? Depth { get; }

        Sync.Common.Entities.FileSystem.ServerPath FileSpacePath { get; }
        Sync.Common.Entities.FileSystem.Path BaseFolderPath { get; }

        /// <summary>
        /// Combine this query with others. Use only explicit queries as parameters (without additional search options)!
        /// </summary>
        IItemQueryWithOptions<T> CombineWith(params IItemQuery<T>[] otherQueries);
    }
}
