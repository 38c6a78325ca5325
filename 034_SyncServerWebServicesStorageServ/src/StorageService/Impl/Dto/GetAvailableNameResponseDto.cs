/*
 * Reply carrying a single name. Required.Always makes deserialization fail when the name key is
 * missing or null.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class GetAvailableNameResponseDto
    {
        [JsonProperty(PropertyName = "name", Required = Required.Always)]
        public string Name { get; set; }

    }
}
