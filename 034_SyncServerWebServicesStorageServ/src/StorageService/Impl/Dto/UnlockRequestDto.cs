/*
 * Holds an unlock request read from JSON: the raw path string plus the display name and identity
 * of the requester.
 */
using Newtonsoft.Json;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class UnlockRequestDto
    {
        [JsonProperty(PropertyName = "path")]
        public string PathStr { get; set; }

        /// <summary>
        /// Each read builds a new ServerPath from the current PathStr, so repeated reads return
        /// separate objects.
        /// </summary>
        public ServerPath Path { get { return new ServerPath(PathStr); } }

        [JsonProperty(PropertyName = "requester_display_name")]
        public string RequesterDisplayName { get; set; }

        [JsonProperty(PropertyName = "requester_identity")]
        public GuidIdentity RequesterIdentity { get; set; }
    }
}
