/*
 * Carries a user's disk usage in bytes under the disk_usage_bytes key.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.Users
{
    public class UserStatisticsDto
    {
        [JsonProperty("disk_usage_bytes")]
        public long DiskUsageBytes { get; set; }
    }
}
