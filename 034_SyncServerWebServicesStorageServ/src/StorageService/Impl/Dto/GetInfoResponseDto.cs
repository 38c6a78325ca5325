/*
 * Storage settings reply: limits on version count, version age and trashed file age, plus whether
 * purging is allowed. All fields are non-nullable, so a missing key reads as 0 or false.
 */
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class GetInfoResponseDto
    {
        [JsonProperty(PropertyName = "version_count_limit")]
        public int VersionCountLimit { get; set; }

        [JsonProperty(PropertyName = "version_age_limit")]
        public int VersionAgeLimit { get; set; }

        [JsonProperty(PropertyName = "trashed_file_age_limit")]
        public int TrashedFileAgeLimit { get; set; }

        [JsonProperty(PropertyName = "is_purge_allowed")]
        public bool PurgeAllowed { get; set; }
    }
}
