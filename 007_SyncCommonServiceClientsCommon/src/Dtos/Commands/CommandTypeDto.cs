/*
 * Kinds of command, each with its wire name.
 */
using System.Runtime.Serialization;

namespace Sync.Common.ServiceClients.Common.Dtos.Commands
{
    public enum CommandTypeDto
    {
        /// <summary>
        /// Unknown is the zero value that unset fields take, and it has no EnumMember text.
        /// </summary>
        Unknown,
        [EnumMember(Value = "reset")]
        Reset,
        [EnumMember(Value = "reindex")]
        Reindex,
        [EnumMember(Value = "wipe")]
        Wipe,
        [EnumMember(Value = "create_diagnostic_report")]
        CreateDiagnosticReport,
        [EnumMember(Value = "delete_events")]
        DeleteEvents,
        [EnumMember(Value = "reupload_file")]
        ReuploadFile,
        /// <summary>
        /// Serialized as "reapply_policy", which is not a snake-case form of the member name.
        /// </summary>
        [EnumMember(Value = "reapply_policy")]
        ReapplyAdminPolicy,
        [EnumMember(Value = "reencrypt")]
        Reencrypt
    }
}
