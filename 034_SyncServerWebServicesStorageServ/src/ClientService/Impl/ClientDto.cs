/*
 * JSON body for updating a client record. Every property uses NullValueHandling.Ignore, so a null
 * field is left out of the JSON rather than sent as null. UpdateClientRequest copies each field
 * straight from the client entity, so a field the entity leaves null is not sent at all.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Sync.Server.WebServices.StorageService.Client.ClientService.Impl
{
    public class ClientDto
    {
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

        /// <summary>
        /// Free-form string pairs, serialized as a JSON object; when null the whole "details" key
        /// is omitted.
        /// </summary>
        [JsonProperty(PropertyName = "details", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Details { get; set; }
    }
}
