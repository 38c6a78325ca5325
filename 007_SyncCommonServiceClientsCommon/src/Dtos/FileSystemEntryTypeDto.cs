/*
 * Kind of file system entry, file or folder, mapped to lowercase wire names.
 */
using System.Runtime.Serialization;

namespace Sync.Common.ServiceClients.Common.Dtos
{
    public enum FileSystemEntryTypeDto
    {
        [EnumMember(Value="file")]
        File,
        [EnumMember(Value = "folder")]
        Folder
    }
}
