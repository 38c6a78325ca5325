/*
 * The four kinds of server file-system entry. ServerFileSystemEntryExtensions converts each one to
 * and from the entity type, and File is pinned to 0.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sync.Server.WebServices.Common.Dto.Permissions;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.Common.Dto
{
    public enum ServerFileSystemEntryTypeDto
    {
        [EnumMember(Value = "file")]
        File = 0,

        [EnumMember(Value = "folder")]
        Folder,

        [EnumMember(Value = "link")]
        Link,

        [EnumMember(Value = "share")]
        Share
    }
}
