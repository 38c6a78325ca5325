/*
 * Ascending or descending order for the sortable queries.
 */
namespace Sync.Common.Entities
{
	public enum SortDirection
	{
		Ascending,
		Descending
	}
}
