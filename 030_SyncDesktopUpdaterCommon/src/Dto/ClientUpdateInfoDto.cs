/*
 * JSON form of ClientUpdateInfo, with snake_case names set through JsonProperty. ClientID is
 * carried as a string and converted by ClientUpdateInfoExtensions.
 */
using System;
using Newtonsoft.Json;

namespace Sync.Desktop.Updater.Common.Dto {
    public class ClientUpdateInfoDto {
        [JsonProperty("client_id")]
        public string ClientID { get; set; }

        [JsonProperty("user_identity")]
        public string UserIdentity { get; set; }

        [JsonProperty("organization_id")]
        public long OrganizationID { get; set; }

        [JsonProperty("update_service_url")]
        public string UpdateServiceUrl { get; set; }

        [JsonProperty("timestamp")]
        public DateTime TimeStamp { get; set; }
    }
}
