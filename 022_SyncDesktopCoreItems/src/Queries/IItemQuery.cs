/*
 * Immutable item filter that can match any item or one already typed as T.
 */
namespace Sync.Desktop.Core.Items.Queries
{
    using Sync.Common.Utils.Attributes;

    [Immutable]
    public interface IItemQuery<in T> where T : class, IItem
    {
        bool Matches(IItem item);

        bool Matches(T item);
    }
}
