/*
 * Enumerations for audit log queries: the fields results can be sorted by and the activity
 * categories they can be narrowed to. Each EnumMember value is the lowercase string name the
 * member takes when serialized as text.
 */
using System.Runtime.Serialization;

namespace Sync.Server.WebServices.Common.Dto.AuditLog
{
    public enum AuditLogSortablePropertiesDto
    {
        [EnumMember(Value = "date")]
        Date,

        [EnumMember(Value = "user_display_name")]
        UserDisplayName,

        [EnumMember(Value = "file_or_folder_name")]
        FileOrFolderName
    }

    public enum AuditLogCategoryPropertiesDto
    {
        [EnumMember(Value = "add")]
        Add,

        [EnumMember(Value = "update")]
        Update,

        [EnumMember(Value = "share")]
        Share,

        [EnumMember(Value = "delete")]
        Delete,

        [EnumMember(Value = "restore")]
        Restore,

        [EnumMember(Value = "lock")]
        Lock,

        [EnumMember(Value = "comment")]
        Comment
    }
}
