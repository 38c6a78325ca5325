/*
 * The shared fields of files and folders. The converter attribute lets JSON be deserialized into
 * this abstract type by creating the matching concrete subclass. TrashInfo may be null, and the
 * entity mappers convert it only when it is present.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.Files
{
    [JsonConverter(typeof(FileSystemObjectJsonConverter))]
    public abstract class FileSystemObjectDto
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("is_trashed")]
        public bool IsTrashed { get; set; }

        [JsonProperty("owner_path")]
        public string OwnerPath { get; set; }

        [JsonProperty("trash_info")]
        public TrashDto TrashInfo { get; set; }
    }
}
