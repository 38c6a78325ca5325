/*
 * Maps the JSON description of one stored file version onto settable properties through
 * Newtonsoft.Json attribute names; the JSON field names differ from the property names, so
 * renaming a property leaves the wire format unchanged.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class ServerFileVersionDto
    {
        /// <summary>
        /// Hash is filled from the sha256 field in the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "sha256")]
        public string Hash { get; set; }
        [JsonProperty(PropertyName = "modification_date")]
        public DateTime LastModifiedDate { get; set; }
        [JsonProperty(PropertyName = "author_display_name")]
        public string AuthorDisplayName { get; set; }
        [JsonProperty(PropertyName = "author_identity")]
        public GuidIdentity AuthorIdentity { get; set; }
        [JsonProperty(PropertyName = "size")]
        public long Size { get; set; }
        [JsonProperty(PropertyName = "version_number")]
        public int VersionNumber { get; set; }
        /// <summary>
        /// UploadDate comes from upload_date, a separate field from modification_date above, so the
        /// two dates are read independently.
        /// </summary>
        [JsonProperty(PropertyName = "upload_date")]
        public DateTime UploadDate { get; set; }
    }
}
