/*
 * Maps a JSON search result through Newtonsoft.Json: the total_item_count field goes to TotalCount
 * and the items array to FileSystemEntries.
 */
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public class SearchResultDto
    {
        [JsonProperty(PropertyName = "total_item_count")]
        public int TotalCount { get; set; }

        [JsonProperty(PropertyName = "items")]
        public SearchEntryDto[] FileSystemEntries { get; set; }
    }
}
