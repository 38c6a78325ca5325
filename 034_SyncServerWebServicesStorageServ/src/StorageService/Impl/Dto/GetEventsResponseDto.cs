/*
 * Reply to the events request, shaped like it: per-file-space results, plus groups of organization
 * and policy events. Both group types extend RevisionDto, so each one carries a revision number
 * beside its event array.
 */
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto {
    public class GetEventsResponseDto {
        [JsonProperty(PropertyName = "filespaces")]
        public GetFileSpaceEventsResponseDto[] FileSpaces { get; set; }

        [JsonProperty(PropertyName = "organization")]
        public OrganizationEventsDto Organization { get; set; }

        [JsonProperty(PropertyName = "policies")]
        public PolicyEventsDto Policies { get; set; }
    }

    public class OrganizationEventsDto : RevisionDto {
        /// <summary>
        /// A null array is left out when serialized.
        /// </summary>
        [JsonProperty(PropertyName = "events", NullValueHandling = NullValueHandling.Ignore)]
        public OrganizationEventDto[] Events { get; set; }
    }

    public class PolicyEventsDto : RevisionDto {
        [JsonProperty(PropertyName = "events", NullValueHandling = NullValueHandling.Ignore)]
        public PolicyEventDto[] Events { get; set; }
    }
}
