/*
 * One entry of a batch delete request, written by Json.NET as an object with type, sha256 and path
 * keys.
 */
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class BatchDeleteItemDto
    {
        [JsonProperty(PropertyName = "type")]
        public ServerFileSystemEntryTypeDto EntryType { get; set; }

        [JsonProperty(PropertyName = "sha256")]
        public string Hash { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }
    }
}
