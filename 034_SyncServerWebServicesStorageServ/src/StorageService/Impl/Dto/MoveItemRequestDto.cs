/*
 * Move request body holding a single value under the path key.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class MoveItemRequestDto
    {
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }
    }
}
