/*
 * Maps one file system entry to snake_case JSON: content hash, path, size, version, lock and
 * upload details, tags, the level and the entry's PermissionDto list. SearchEntryDto derives from
 * it and adds only highlight ranges, so any key added here also appears in search results.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;
using Sync.Server.WebServices.Common.Dto.Permissions;

namespace Sync.Server.WebServices.Common.Dto
{
    public class ServerFileSystemEntryDto
    {
        [JsonProperty(PropertyName = "sha256")]
        public string Hash { get; set; }

        [JsonProperty(PropertyName = "deleted")]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Not nullable, unlike EventDto's modification_date, so a missing key yields
        /// DateTime.MinValue. The lock_date and upload_date fields below are nullable and stay null
        /// instead.
        /// </summary>
        [JsonProperty(PropertyName = "modification_date")]
        public DateTime LastModifiedDate { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "size")]
        public long Size { get; set; }

        [JsonProperty(PropertyName = "target_path")]
        public string TargetPath { get; set; }

        [JsonProperty(PropertyName = "type")]
        public ServerFileSystemEntryTypeDto Type { get; set; }

        [JsonProperty(PropertyName = "version_number")]
        public int VersionNumber { get; set; }

        [JsonProperty(PropertyName = "comment_count")]
        public int CommentCount { get; set; }

        [JsonProperty(PropertyName = "locker_identity")]
        public GuidIdentity LockerIdentity { get; set; }

        [JsonProperty(PropertyName = "locker_display_name")]
        public string LockerDisplayName { get; set; }

        [JsonProperty(PropertyName = "lock_date")]
        public DateTime? LockDate { get; set; }

        [JsonProperty(PropertyName = "upload_date")]
        public DateTime? UploadDate { get; set; }

        /// <summary>
        /// Each PermissionDto converts its own level and type strings when read, so reading those
        /// properties on a list entry calls ServerFormats each time.
        /// </summary>
        [JsonProperty(PropertyName = "permissions")]
        public PermissionDto[] Permissions { get; set; }

        [JsonProperty(PropertyName = "is_synced_by_default")]
        public bool? IsSyncedByDefault { get; set; }

        [JsonProperty(PropertyName = "is_inherited_from_group")]
        public bool? IsInheritedFromGroup { get; set; }

        [JsonProperty(PropertyName = "tags")]
        public string[] Tags { get; set; }

        [JsonProperty(PropertyName = "level")]
        public PermissionLevelDto PermissionLevel { get; set; }

        [JsonProperty(PropertyName = "is_grantee_notified")]
        public bool IsGranteeNotified { get; set; }
    }
}
