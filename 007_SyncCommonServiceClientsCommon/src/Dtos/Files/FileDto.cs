/*
 * The concrete file form that FileSystemObjectJsonConverter creates for the File type.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.Files
{
    [JsonConverter(typeof(FileSystemObjectJsonConverter))]
    public class FileDto : FileSystemObjectDto
    {
    }
}
