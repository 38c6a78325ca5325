/*
 * Kinds of object an event can concern, each with its wire name.
 */
using System.Runtime.Serialization;

namespace Sync.Common.ServiceClients.Common.Dtos.Events
{
    public enum EventTypeDto
    {
        /// <summary>
        /// Unknown is the zero value, so an unset field reads as Unknown. It has no EnumMember
        /// text.
        /// </summary>
        Unknown,
        [EnumMember(Value = "file")]
        File,
        [EnumMember(Value = "folder")]
        Folder,
        [EnumMember(Value = "permission")]
        Permission,
        [EnumMember(Value = "link")]
        Link,
        [EnumMember(Value = "lock")]
        Lock,
        [EnumMember(Value = "comment")]
        Comment,
        [EnumMember(Value = "unlock_request")]
        UnlockRequest,
        [EnumMember(Value = "command")]
        Command,
        [EnumMember(Value = "tag")]
        Tag,
        [EnumMember(Value = "share")]
        Share
    }
}
