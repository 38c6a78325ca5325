/*
 * Base for event request and reply parts that carry a revision number as a long.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto {
    public class RevisionDto {
        [JsonProperty(PropertyName = "revision")]
        public long Revision { get; set; }
    }
}
