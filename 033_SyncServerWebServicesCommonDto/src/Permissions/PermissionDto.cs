/*
 * Maps one permission entry to snake_case JSON and derives typed values from two raw strings. The
 * level and type keys are kept as text in PermissionLevelStr and EntryTypeStr, and the read-only
 * PermissionLevel and EntryType properties pass them to ServerFormats on every read. Only
 * is_synced_by_default and is_inherited_from_group carry NullValueHandling.Ignore, so the nullable
 * grantee_status, grantee_type and is_grantee_notified are written as explicit nulls when unset.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Server.WebServices.Common.Dto.Contacts;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.Common.Dto.Permissions
{
    public class PermissionDto
    {
        [JsonProperty(PropertyName = "grantee_identity")]
        public Identity Identity { get; set; }

        [JsonProperty(PropertyName = "is_linked")]
        public bool IsLinked { get; set; }

        [JsonProperty(PropertyName = "is_grantee_notified")]
        public bool? IsGranteeNotified { get; set; }

        [JsonProperty(PropertyName = "link_path")]
        public string LinkPath { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "level")]
        public string PermissionLevelStr { get; set; }

        [JsonProperty(PropertyName = "owner_display_name")]
        public string OwnerDisplayName { get; set; }

        [JsonProperty(PropertyName = "grantee_display_name")]
        public string GranteeDisplayName { get; set; }

        /// <summary>
        /// A plain long, so a missing expiration_period reads as 0.
        /// </summary>
        [JsonProperty(PropertyName = "expiration_period")]
        public long ExpirationPeriod { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "creation_date")]
        public DateTime CreationDate { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string EntryTypeStr { get; set; }

        [JsonProperty(PropertyName = "is_direct")]
        public bool IsDirect { get; set; }

        [JsonProperty(PropertyName = "is_synced_by_default", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsSyncedByDefault { get; set; }

        [JsonProperty(PropertyName = "grantee_status")]
        public UserStatusDto? GranteeStatus { get; set; }

        [JsonProperty(PropertyName = "grantee_type")]
        public ContactTypeDto? GranteeType { get; set; }

        [JsonProperty(PropertyName = "is_inherited_from_group", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsInheritedFromGroup { get; set; }

        /// <summary>
        /// Unlike EventDto.PermissionLevel, there is no null or empty check and the result is not
        /// nullable. A missing level therefore goes straight to ConvertFromServerPermissionLevel,
        /// and that method's outcome decides what callers get.
        /// </summary>
        public PermissionLevel PermissionLevel
        {
            get { return ServerFormats.ConvertFromServerPermissionLevel(PermissionLevelStr); }
        }

        /// <summary>
        /// Same pattern for the entry type: EntryTypeStr is converted on each read and the result
        /// is never cached.
        /// </summary>
        public FileSystemEntryType EntryType
        {
            get { return ServerFormats.ConvertFromFileSystemEntryType(EntryTypeStr); }
        }
    }
}
