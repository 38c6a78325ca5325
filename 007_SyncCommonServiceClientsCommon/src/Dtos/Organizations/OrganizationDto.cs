/*
 * Holds organisation settings where every field is nullable and marked with
 * NullValueHandling.Ignore. Serializing writes only the fields that are set. Deserializing leaves
 * absent keys null, which keeps a missing value apart from 0 or false. Numbers are kept as plain
 * ints and longs with no unit conversion. AntivirusScan stays a raw string and is not parsed into
 * an enum.
 */
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;

namespace Sync.Common.ServiceClients.Common.Dtos.Organizations
{
    public class OrganizationDto
    {
        /// <summary>
        /// ID is optional as well, so an object without an ID is written without an "id" key. For
        /// example, new OrganizationDto { IsTest = true } serializes to just {"is_test":true}, and
        /// every other key is omitted.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int? ID { get; set; }

        [JsonProperty("version_count_limit", NullValueHandling = NullValueHandling.Ignore)]
        public int? VersionCountLimit { get; set; }

        [JsonProperty("version_age_limit", NullValueHandling = NullValueHandling.Ignore)]
        public int? VersionAgeLimit { get; set; }

        [JsonProperty("trashed_file_age_limit", NullValueHandling = NullValueHandling.Ignore)]
        public int? TrashedFileAgeLimit { get; set; }

        [JsonProperty("distinguished_name", NullValueHandling = NullValueHandling.Ignore)]
        public string DistinguishedName { get; set; }

        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty("customization_id", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomizationID { get; set; }

        [JsonProperty("antivirus_scan", NullValueHandling = NullValueHandling.Ignore)]
        public string AntivirusScan { get; set; }

        [JsonProperty("are_new_external_users_allowed", NullValueHandling = NullValueHandling.Ignore)]
        public bool? AreNewExternalUsersAllowed { get; set; }

        [JsonProperty("is_admin_file_management_enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsAdminFileManagementEnabled { get; set; }

        [JsonProperty("is_file_server_sync_enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsFileServerSyncEnabled { get; set; }

        [JsonProperty("is_test", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsTest { get; set; }

        /// <summary>
        /// When this is null it is omitted on write, the same as every other field here.
        /// </summary>
        [JsonProperty("admin_identity", NullValueHandling = NullValueHandling.Ignore)]
        public GuidIdentity AdminIdentity { get; set; }

        [JsonProperty("admin_disk_usage_bytes", NullValueHandling = NullValueHandling.Ignore)]
        public long? AdminDiskUsageBytes { get; set; }

        [JsonProperty("is_purge_only_allowed_for_admin", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsPurgeOnlyAllowedForAdmin { get; set; }

        [JsonProperty("pod_id", NullValueHandling = NullValueHandling.Ignore)]
        public string PodID { get; set; }

        [JsonProperty("desktop_clients_limit", NullValueHandling = NullValueHandling.Ignore)]
        public int? DesktopClientsLimit { get; set; }

        [JsonProperty("mobile_clients_limit", NullValueHandling = NullValueHandling.Ignore)]
        public int? MobileClientsLimit { get; set; }
    }
}
