/*
 * Describes one event received from or sent to the sync service as a single flat JSON object with
 * fields for every event kind. Date, Revision, Type, Action and Path are non-nullable, so when
 * JSON lacks them they keep their type defaults. Each grouped field is a reference or nullable
 * type, so an event that does not carry it deserializes with null there, and a null is kept apart
 * from a real zero or false. The command type is the one derived value: it is stored as raw text
 * and parsed on demand by the CommandType getter.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;
using Sync.Common.ServiceClients.Common.Dtos.Commands;
using Sync.Common.ServiceClients.Common.Dtos.Contacts;
using Sync.Common.ServiceClients.Common.Dtos.Permissions;
using Sync.Common.ServiceClients.Common.Dtos.Users;
using Sync.Common.Utils;

namespace Sync.Common.ServiceClients.Common.Dtos.Events
{
    public class EventDto
    {
        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }

        [JsonProperty(PropertyName = "revision")]
        public long Revision { get; set; }

        [JsonProperty(PropertyName = "type")]
        public EventTypeDto Type { get; set; }

        [JsonProperty(PropertyName = "action")]
        public EventActionDto Action { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        #region File change related event properties

        /// <summary>
        /// Nullable so that an event without a size gives null rather than 0, which would be a
        /// valid size for an empty file.
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public long? FileSize { get; set; }

        [JsonProperty(PropertyName = "modification_date")]
        public DateTime? LastModifiedDate { get; set; }

        [JsonProperty(PropertyName = "sha256")]
        public string Hash { get; set; }

        [JsonProperty(PropertyName = "version_number")]
        public int? VersionNumber { get; set; }

        #endregion

        #region Permissions related event properties

        /// <summary>
        /// A nullable enum, so it stays null when target_type is absent and callers can tell that
        /// apart from any real entry type.
        /// </summary>
        [JsonProperty(PropertyName = "target_type")]
        public FileSystemEntryTypeDto? TargetType { get; set; }

        /// <summary>
        /// Typed as Identity, while the lock, comment and forensics identities below are
        /// GuidIdentity.
        /// </summary>
        [JsonProperty(PropertyName = "grantee_identity")]
        public Identity GranteeIdentity { get; set; }

        [JsonProperty(PropertyName = "grantee_display_name")]
        public string GranteeDisplayName { get; set; }

        [JsonProperty(PropertyName = "is_linked")]
        public bool? IsLinked { get; set; }

        [JsonProperty(PropertyName = "level")]
        public PermissionLevelDto? PermissionLevel { get; set; }

        [JsonProperty(PropertyName = "target_path")]
        public string TargetPath { get; set; }

        #endregion

        #region Rehydrate event properties

        [JsonProperty(PropertyName = "old_path")]
        public string OldPath { get; set; }

        #endregion

        #region Weblink event properties

        [JsonProperty(PropertyName = "link_path")]
        public string LinkPath { get; set; }

        #endregion

        #region File lock event properties

        [JsonProperty(PropertyName = "locker_identity")]
        public GuidIdentity LockerIdentity { get; set; }

        [JsonProperty(PropertyName = "locker_display_name")]
        public string LockerDisplayName { get; set; }

        #endregion

        #region File lock request event properties

        [JsonProperty(PropertyName = "requester_identity")]
        public GuidIdentity RequesterIdentity { get; set; }

        [JsonProperty(PropertyName = "requester_display_name")]
        public string RequesterDisplayName { get; set; }

        #endregion

        #region Comment event properties

        [JsonProperty(PropertyName = "comment_id")]
        public string CommentID { get; set; }

        [JsonProperty(PropertyName = "comment_text")]
        public string CommentText { get; set; }

        [JsonProperty(PropertyName = "comment_author_identity")]
        public GuidIdentity CommentAuthorIdentity { get; set; }

        [JsonProperty(PropertyName = "comment_author_display_name")]
        public string CommentAuthorDisplayName { get; set; }

        [JsonProperty(PropertyName = "comment_parent_id")]
        public string CommentParentID { get; set; }

        #endregion

        #region Restore file version event properties

        [JsonProperty(PropertyName = "file_version_number")]
        public int? FileVersionNumber { get; set; }

        #endregion

        #region Forensics event properties

        /// <summary>
        /// Held as a plain string so that the JSON deserializes whatever command_type text arrives;
        /// it is turned into an enum only when CommandType is read.
        /// </summary>
        [JsonProperty(PropertyName = "command_type")]
        public string CommandTypeStr { get; set; }

        /// <summary>
        /// Has no JsonProperty name and is recomputed on every read without caching. A null or
        /// empty string gives null. Text the helper can parse gives that member. Any other text
        /// gives CommandTypeDto.Unknown. For example, an event with no command_type yields null,
        /// while one with a value the enum does not list yields Unknown.
        /// </summary>
        public CommandTypeDto? CommandType
        {
            get {
                if (string.IsNullOrEmpty(CommandTypeStr)) {
                    return null;
                }

                CommandTypeDto type;
                // When parsing fails, control falls through to Unknown instead of an exception
                // reaching the caller.
                if (EnumHelper.TryParseEnumWithMemberAttributes<CommandTypeDto>(CommandTypeStr, out type)) {
                    return type;
                }

                // Unknown marks text that was present but unrecognised, which null cannot express
                // because null already means the field was missing.
                return CommandTypeDto.Unknown;
            }
        }

        [JsonProperty(PropertyName = "user_identity")]
        public GuidIdentity UserIdentity { get; set; }

        [JsonProperty(PropertyName = "user_display_name")]
        public string UserDisplayName { get; set; }

        [JsonProperty(PropertyName = "owner_display_name")]
        public string OwnerDisplayName { get; set; }

        [JsonProperty(PropertyName = "verbosity")]
        public string Verbosity { get; set; }

        #endregion

        #region default contact event properties

        [JsonProperty(PropertyName = "is_synced_by_default")]
        public bool? IsSyncedByDefault { get; set; }

        [JsonProperty(PropertyName = "user_type")]
        public ContactTypeDto? UserType { get; set; }

        [JsonProperty(PropertyName = "user_status")]
        public UserStatusDto? UserStatus { get; set; }

        [JsonProperty(PropertyName = "is_inherited_from_group")]
        public bool? IsInheritedFromGroup { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        #endregion

        /// <summary>
        /// This field sits outside every region, so no event group above claims it.
        /// </summary>
        [JsonProperty(PropertyName = "is_grantee_notified")]
        public bool? IsGranteeNotified { get; set; }
    }
}
