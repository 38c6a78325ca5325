/*
 * Maps the KMS key JSON fields id, version and material onto properties; the material arrives as a
 * hex string.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.KmsService.Impl.Dto
{
    public class GetKeyInfoResponseDto
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "material")]
        public string KeyMaterial { get; set; }
    }
}
