/*
 * Paged newsfeed query; the sort key, category filter and both date bounds are nullable and may
 * stay unset.
 */
using Sync.Common.Entities.Paging;
using System;

namespace Sync.Common.Entities.Newsfeed
{
    public class NewsfeedQuery : SortablePagingQuery<NewsfeedSortBy?>
    {
        public NewsfeedFilterByCategory? FilterByCategory { get; set; }
        public DateTime? FilterByDateStart { get; set; }
        public DateTime? FilterByDateEnd { get; set; }
    }
}
