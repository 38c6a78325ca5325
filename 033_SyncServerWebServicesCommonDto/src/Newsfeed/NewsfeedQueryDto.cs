/*
 * Newsfeed query with an optional category and date range. Unlike the other queries, its sort type
 * argument is nullable, so the sort key may be absent.
 */
using System;
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto.Paging;

namespace Sync.Server.WebServices.Common.Dto.Newsfeed
{
    public class NewsfeedQueryDto : SortableQueryDto<NewsfeedSortByDto?>
    {
        [JsonProperty(PropertyName = "filter_by_category", NullValueHandling = NullValueHandling.Ignore)]
        public NewsfeedFilterByCategoryDto? FilterByCategory { get; set; }

        /// <summary>
        /// Either date bound may be sent without the other.
        /// </summary>
        [JsonProperty(PropertyName = "filter_by_date_from", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? FilterByDateFrom { get; set; }

        [JsonProperty(PropertyName = "filter_by_date_to", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? FilterByDateTo { get; set; }
    }
}
