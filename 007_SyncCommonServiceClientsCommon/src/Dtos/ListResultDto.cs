/*
 * JSON shape of a list result: the returned items, plus a total item count carried as a separate
 * field.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos
{
    public class ListResultDto<TItem>
    {
        [JsonProperty(PropertyName = "items")]
        public TItem[] Items { get; set; }

        [JsonProperty(PropertyName = "total_item_count")]
        public long TotalItemCount { get; set; }
    }
}
