/*
 * Per-file-space part of the events reply, carrying a path and the inherited revision. The error
 * code and the events array are both nullable.
 */
using Newtonsoft.Json;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Server.WebServices.Common.Dto;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto {
    public class GetFileSpaceEventsResponseDto : RevisionDto {
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        /// <summary>
        /// Nullable enum, so a reply without an error leaves it null; it is omitted when null on
        /// write.
        /// </summary>
        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public EventRetrievalError? ErrorCode { get; set; }

        [JsonProperty(PropertyName = "events", NullValueHandling = NullValueHandling.Ignore)]
        public EventDto[] Events { get; set; }
    }
}
