/*
 * Request body for fetching events. It holds one entry per file space, plus a revision each for
 * organization and policy events.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto {
    public class GetEventsRequestDto {
        [JsonProperty(PropertyName = "filespaces")]
        public GetFileSpaceEventsRequestDto[] FileSpaces { get; set; }

        [JsonProperty(PropertyName = "organization")]
        public RevisionDto Organization { get; set; }

        [JsonProperty(PropertyName = "policies")]
        public RevisionDto Policies { get; set; }
    }
}
