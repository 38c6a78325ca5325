using System;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.OrganizationAccessCode
{
    /// <summary>
    /// Represents organization access code for the user to scan.
    /// </summary>
    public class OrganizationAccessCodeDto
    {
        /// <summary>
        /// Gets or sets high-entropy cryptographic random string that represents the organization access code.
        /// </summary>
        [JsonProperty(PropertyName = "code", NullValueHandling = NullValueHandling.Ignore)]
        public String AccessCode { get; set; }

        /// <summary>
        /// Gets or sets number of seconds in which the access code will expire.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in", NullValueHandling = NullValueHandling.Ignore)]
        public int ExpiresIn { get; set; }
    }
}
