/*
 * Pairs one page of items with total_item_count; here Items is any enumerable, unlike
 * Paging.QueryResultsDto's array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto
{
    public class QueryResultsDto<TItem>
    {
        [JsonProperty("items")]
        public IEnumerable<TItem> Items { get; set; }


        [JsonProperty("total_item_count")]
        public int TotalItemCount { get; set; }

    }
}
