/*
 * Enumerations for server events: the kind of object an event concerns, the action taken on it,
 * and the commands sent to clients. Event and command types carry explicit numbers, so reordering
 * members does not change their integer values.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto
{
    public enum EventTypeDto
    {
        /// <summary>
        /// Unknown is the zero default and, unlike every other member, has no EnumMember string
        /// name.
        /// </summary>
        Unknown = 0,

        [EnumMember(Value = "file")]
        File = 1,

        [EnumMember(Value = "folder")]
        Folder = 2,

        [EnumMember(Value = "permission")]
        Permission = 3,

        [EnumMember(Value = "link")]
        Link = 4,

        [EnumMember(Value = "lock")]
        Lock = 5,

        [EnumMember(Value = "comment")]
        Comment = 6,

        [EnumMember(Value = "unlock_request")]
        UnlockRequest = 7,

        [EnumMember(Value = "command")]
        Command = 8,

        [EnumMember(Value = "tag")]
        Tag = 9,

        [EnumMember(Value = "share")]
        Share = 10
    }

    public enum ServerEventActionDto
    {
        /// <summary>
        /// Created is pinned to 0, so an unset action field reads as Created.
        /// </summary>
        [EnumMember(Value = "created")]
        Created = 0,

        [EnumMember(Value = "deleted")]
        Deleted,

        [EnumMember(Value = "updated")]
        Updated,

        [EnumMember(Value = "restored")]
        Restored,

        [EnumMember(Value = "moved")]
        Moved,

        [EnumMember(Value = "expired")]
        Expired
    }

    public enum CommandTypeDto
    {
        [EnumMember(Value = "unknown")]
        Unknown = 0,

        [EnumMember(Value = "reset")]
        Reset = 1,

        [EnumMember(Value = "reindex")]
        Reindex = 2,

        [EnumMember(Value = "wipe")]
        Wipe = 3,

        [EnumMember(Value = "create_diagnostic_report")]
        CreateDiagnosticReport = 4,

        [EnumMember(Value = "reupload_file")]
        ReuploadFile = 5,

        /// <summary>
        /// The wire name "reapply_policy" does not follow the member name ReapplyAdminPolicy, so
        /// changing either side must keep them matched.
        /// </summary>
        [EnumMember(Value = "reapply_policy")]
        ReapplyAdminPolicy = 6,
    }
}
