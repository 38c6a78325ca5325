/*
 * Maps one server event record to snake_case JSON keys through Newtonsoft JsonProperty attributes,
 * with every field in a single flat class. Two values arrive as raw strings, level and
 * command_type. The read-only PermissionLevel and CommandType properties convert them on each read
 * and return null when the string is null or empty. Non-nullable fields such as size,
 * version_number and date keep their type defaults when a key is missing, while the nullable ones
 * stay null, so only for the latter can callers tell that a value was absent.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Server.WebServices.Common.Dto.Contacts;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.Common.Dto
{
    public class EventDto
    {
        /// <summary>
        /// Builds a one-line "label: value" dump in which placeholder {n} takes the argument at
        /// position n, so adding a field means adding a label and an argument at the same index. It
        /// covers 37 values but not UserType, UserStatus, IsInheritedFromGroup or
        /// IsGranteeNotified. It reads PermissionLevel and CommandType, so each call also runs both
        /// conversions. Null values print as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(@"Date: {0}, Revision: {1}, Type: {2}, Action: {3}, Path: {4}, FileSize: {5}, LastModifiedDate: {6}, Hash: {7}, VersionNumber: {8}, TargetType: {9}, Identity: {10}, IdentityDisplayName: {11}, IsLinked: {12}, PermissionLevelStr: {13}, TargetPath: {14}, OldPath: {15}, LinkPath: {16}, LockerIdentity: {17}, LockerDisplayName: {18}, RequesterIdentity: {19}, RequesterDisplayName: {20}, CommentID: {21}, CommentText: {22}, CommentAuthorIdentity: {23}, CommentAuthorDisplayName: {24}, CommentParentID: {25}, FileVersionNumber: {26}, CommandTypeStr: {27}, UserIdentity: {28}, UserDisplayName: {29}, OwnerIdentityStr: {30}, OwnerDisplayName: {31}, Verbosity: {32}, IsSyncedByDefault: {33}, PermissionLevel: {34}, CommandType: {35}, Name: {36}", Date, Revision, Type, Action, Path, FileSize, LastModifiedDate, Hash, VersionNumber, TargetType, Identity, IdentityDisplayName, IsLinked, PermissionLevelStr, TargetPath, OldPath, LinkPath, LockerIdentity, LockerDisplayName, RequesterIdentity, RequesterDisplayName, CommentID, CommentText, CommentAuthorIdentity, CommentAuthorDisplayName, CommentParentID, FileVersionNumber, CommandTypeStr, UserIdentity, UserDisplayName, OwnerIdentityStr, OwnerDisplayName, Verbosity, IsSyncedByDefault, PermissionLevel, CommandType, Name);
        }

        /// <summary>
        /// A missing date key leaves DateTime.MinValue, since the type is not nullable.
        /// </summary>
        [JsonProperty(PropertyName = "date")] public DateTime Date { get; set; }

        [JsonProperty(PropertyName = "revision")] public long Revision { get; set; }

        [JsonProperty(PropertyName = "type")] public EventTypeDto Type { get; set; }

        [JsonProperty(PropertyName = "action")] public ServerEventActionDto Action { get; set; }

        [JsonProperty(PropertyName = "path")] public string Path { get; set; }

        [JsonProperty(PropertyName = "size")] public long FileSize { get; set; }

        /// <summary>
        /// Nullable here, unlike FileSize and VersionNumber, so a missing modification_date stays
        /// null instead of taking a default date.
        /// </summary>
        [JsonProperty(PropertyName = "modification_date")] public DateTime? LastModifiedDate { get; set; }

        [JsonProperty(PropertyName = "sha256")] public string Hash { get; set; }

        [JsonProperty(PropertyName = "version_number")] public int VersionNumber { get; set; }

        [JsonProperty(PropertyName = "target_type")] public FileSystemEntryType TargetType { get; set; }

        /// <summary>
        /// Typed as Identity, while the locker, requester, comment author and user fields below use
        /// GuidIdentity.
        /// </summary>
        [JsonProperty(PropertyName = "grantee_identity")]
        public Identity Identity { get; set; }

        [JsonProperty(PropertyName = "grantee_display_name")] public string IdentityDisplayName { get; set; }

        [JsonProperty(PropertyName = "is_linked")] public bool IsLinked { get; set; }

        [JsonProperty(PropertyName = "level")] public string PermissionLevelStr { get; set; }

        [JsonProperty(PropertyName = "target_path")] public string TargetPath { get; set; }

        [JsonProperty(PropertyName = "old_path")] public string OldPath { get; set; }

        [JsonProperty(PropertyName = "link_path")] public string LinkPath { get; set; }

        [JsonProperty(PropertyName = "locker_identity")]
        public GuidIdentity LockerIdentity { get; set; }

        [JsonProperty(PropertyName = "locker_display_name")] public string LockerDisplayName { get; set; }

        [JsonProperty(PropertyName = "requester_identity")]
        public GuidIdentity RequesterIdentity { get; set; }

        [JsonProperty(PropertyName = "requester_display_name")] public string RequesterDisplayName { get; set; }

        [JsonProperty(PropertyName = "comment_id")] public string CommentID { get; set; }

        [JsonProperty(PropertyName = "comment_text")] public string CommentText { get; set; }

        [JsonProperty(PropertyName = "comment_author_identity")]
        public GuidIdentity CommentAuthorIdentity { get; set; }

        [JsonProperty(PropertyName = "comment_author_display_name")]
        public string CommentAuthorDisplayName { get; set; }

        [JsonProperty(PropertyName = "comment_parent_id")] public string CommentParentID { get; set; }

        [JsonProperty(PropertyName = "file_version_number")] public int FileVersionNumber { get; set; }

        [JsonProperty(PropertyName = "command_type")] public string CommandTypeStr { get; set; }

        [JsonProperty(PropertyName = "user_identity")]
        public GuidIdentity UserIdentity { get; set; }

        [JsonProperty(PropertyName = "user_display_name")] public string UserDisplayName { get; set; }

        /// <summary>
        /// Kept as a string rather than an identity type, unlike the other identity keys in this
        /// class.
        /// </summary>
        [JsonProperty(PropertyName = "owner_identity")] public string OwnerIdentityStr { get; set; }

        [JsonProperty(PropertyName = "owner_display_name")] public string OwnerDisplayName { get; set; }

        [JsonProperty(PropertyName = "verbosity")] public string Verbosity { get; set; }

        [JsonProperty(PropertyName = "is_synced_by_default")]
        public bool? IsSyncedByDefault { get; set; }

        /// <summary>
        /// UserType and UserStatus are nullable here, so a missing user_type or user_status stays
        /// null rather than taking the enum's default value.
        /// </summary>
        [JsonProperty(PropertyName = "user_type")] public ContactTypeDto? UserType { get; set; }

        [JsonProperty(PropertyName = "user_status")] public UserStatusDto? UserStatus { get; set; }

        [JsonProperty(PropertyName = "is_inherited_from_group")]
        public bool? IsInheritedFromGroup { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("is_grantee_notified")]
        public bool IsGranteeNotified { get; set; }

        /// <summary>
        /// Recomputed from PermissionLevelStr on every read, and since it has no setter,
        /// deserialization never assigns it. Null or empty text yields null without calling
        /// ServerFormats, so a missing level never reaches the converter.
        /// </summary>
        public PermissionLevel? PermissionLevel
        {
            get
            {
                if (string.IsNullOrEmpty(PermissionLevelStr)) return null;
                return ServerFormats.ConvertFromServerPermissionLevel(PermissionLevelStr);
            }
        }

        /// <summary>
        /// Read-only like PermissionLevel and recomputed on each access, so the parse runs again
        /// every time it is read.
        /// </summary>
        public CommandTypeDto? CommandType
        {
            get
            {
                if (string.IsNullOrEmpty(CommandTypeStr)) return null;
                CommandTypeDto commandType;
                // A non-empty string that the helper cannot match falls through to Unknown, so the
                // result is null only when CommandTypeStr is null or empty. For example, an empty
                // string gives null and an unrecognized one gives CommandTypeDto.Unknown.
                if (EnumHelper.TryParseEnumWithMemberAttributes(CommandTypeStr, out commandType))
                    return commandType;

                return CommandTypeDto.Unknown;
            }
        }
    }
}
