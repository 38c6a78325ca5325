/*
 * Per-user statistics DTO holding disk usage in bytes.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.Users
{
    public class UserStatisticsDto
    {
        [JsonProperty("disk_usage_bytes")]
        public long DiskUsageBytes { get; set; }
    }
}
