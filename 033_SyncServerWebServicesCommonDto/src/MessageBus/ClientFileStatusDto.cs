using System.Runtime.Serialization;

namespace Sync.Server.WebServices.Common.Dto.MessageBus
{
    /// <summary>
    /// Represents status of a file on the client.
    /// </summary>
    public enum ClientFileStatusDto
    {
        [EnumMember(Value = "reading")]
        Reading = 0,

        [EnumMember(Value = "editing")]
        Editing,

        [EnumMember(Value = "pending_upload")]
        PendingUpload,

        [EnumMember(Value = "closed")]
        Closed,

        [EnumMember(Value = "uploading")]
        Uploading
    }
}
