/*
 * Mutable paging request with no range checks on page number or size.
 */
namespace Sync.Common.Entities.Paging
{
    public class PagingQuery
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string SearchString { get; set; }
    }
}
