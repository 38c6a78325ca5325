/*
 * Keys by which newsfeed entries can be sorted.
 */
namespace Sync.Common.Entities.Newsfeed
{
	public enum NewsfeedSortBy
	{
    Date,
    Category,
    Path
	}
}
