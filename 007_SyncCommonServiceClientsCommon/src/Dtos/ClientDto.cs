/*
 * Describes a client device for JSON exchange through Newtonsoft.Json, with each property mapped
 * to a snake_case field name. Every property ignores nulls, so unset members are left out of the
 * written JSON rather than sent as null, and a JSON null leaves the property at its default when
 * reading. Category and LastActivityDate are nullable so that an absent value stays
 * distinguishable from an enum or date default.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Sync.Common.Dtos;

namespace Sync.Common.ServiceClients.Common.Dtos
{
    public class ClientDto
    {
        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
        public string ID { get; set; }

        [JsonProperty(PropertyName = "type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "device_name", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceName { get; set; }

        [JsonProperty(PropertyName = "device_model", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceModel { get; set; }

        [JsonProperty(PropertyName = "os_type", NullValueHandling = NullValueHandling.Ignore)]
        public string OSType { get; set; }

        [JsonProperty(PropertyName = "os_version", NullValueHandling = NullValueHandling.Ignore)]
        public string OSVersion { get; set; }

        [JsonProperty(PropertyName = "category", NullValueHandling = NullValueHandling.Ignore)]
        public ClientCategoryDto? Category { get; set; }

        /// <summary>
        /// Free-form string pairs: a null dictionary is omitted entirely, while an empty one is
        /// written as an empty JSON object.
        /// </summary>
        [JsonProperty(PropertyName = "details", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Details { get; set; }

        [JsonProperty(PropertyName = "os_display_name", NullValueHandling = NullValueHandling.Ignore)]
        public string OSDisplayName { get; set; }

        [JsonProperty(PropertyName = "user_display_name", NullValueHandling = NullValueHandling.Ignore)]
        public string UserDisplayName { get; set; }

        [JsonProperty(PropertyName = "user_identity", NullValueHandling = NullValueHandling.Ignore)]
        public string UserIdentity { get; set; }

        /// <summary>
        /// Null leaves the field out; otherwise the date is written in the serializer's configured
        /// date format.
        /// </summary>
        [JsonProperty(PropertyName = "last_activity_date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastActivityDate { get; set; }
    }
}
