/*
 * Per-file-space part of the events request. It holds a path, the revision inherited from
 * RevisionDto, and an optional folder filter that is left out of the JSON when null.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto {
    public class GetFileSpaceEventsRequestDto : RevisionDto {
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "folder_filter", NullValueHandling = NullValueHandling.Ignore)]
        public string[] FolderFilter { get; set; }
    }
}
