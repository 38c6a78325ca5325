/*
 * Request body for restoring an earlier file version, serialized with Newtonsoft.Json under the
 * field names action and version_number.
 */
using System;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class RestoreFileVersionRequestDto
    {
        /// <summary>
        /// The action is fixed here, so only the version varies; for example, passing 3 serializes
        /// to {"action":"make_current_version","version_number":3}.
        /// </summary>
        public RestoreFileVersionRequestDto(int versionNumber)
        {
            Action = "make_current_version";
            VersionNumber = versionNumber;
        }

        [JsonProperty(PropertyName = "action")]
        public string Action { get; private set; }

        [JsonProperty(PropertyName = "version_number")]
        public int VersionNumber { get; private set; }
    }
}
