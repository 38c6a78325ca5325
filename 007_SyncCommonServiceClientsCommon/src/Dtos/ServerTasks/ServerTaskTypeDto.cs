/*
 * Kinds of server task, written by the attached converter as "restore_file" or "trash_file".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ServerTaskTypeDto
    {
        [EnumMember(Value = "restore_file")]
        RestoreFile,
        [EnumMember(Value = "trash_file")]
        TrashFile
    }
}
