/*
 * Kind of file system object, written as "file" or "folder" by the attached string converter.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Common.ServiceClients.Common.Dtos.Files
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileSystemObjectTypeDto
    {
        [EnumMember(Value="file")]
        File,
        [EnumMember(Value = "folder")]
        Folder
    }
}
