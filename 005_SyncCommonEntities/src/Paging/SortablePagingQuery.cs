/*
 * Adds a sort key of caller-chosen type, plus a direction, to PagingQuery.
 */
namespace Sync.Common.Entities.Paging
{
    public class SortablePagingQuery<TSortType>: PagingQuery
    {
        public TSortType SortBy { get; set; }
        public SortDirection SortDirection { get; set; }
    }
}
