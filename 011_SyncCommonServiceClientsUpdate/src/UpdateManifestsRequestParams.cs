/*
 * Immutable set of values that GetUpdateManifest writes into the manifests query string, one query
 * key per property, such as os_type, enforce_eap and client_id.
 */
using System;

namespace Sync.Common.ServiceClients.Update
{
    public class UpdateManifestsRequestParams
    {
        /// <summary>
        /// The positional order is osType, osVersion, customizationID, type, so customizationID
        /// comes before the client type string even though it is assigned last.
        /// </summary>
        public UpdateManifestsRequestParams(string osType, string osVersion, string customizationID, string type,
                                            bool enforceEapForDevice, long organizationID, Guid clientID,
                                            string userIdentity, string updateServiceUrl)
        {
            OSType = osType;
            OSVersion = osVersion;
            Type = type;
            EnforceEapForDevice = enforceEapForDevice;
            OrganizationID = organizationID;
            ClientID = clientID;
            UserIdentity = userIdentity;
            UpdateServiceUrl = updateServiceUrl;
            CustomizationID = customizationID;
        }

        public string OSType { get; private set; }

        public string CustomizationID { get; private set; }

        public string OSVersion { get; private set; }

        public string Type { get; private set; }

        public long OrganizationID { get; private set; }

        /// <summary>
        /// Sent as a lowercase "true" or "false".
        /// </summary>
        public bool EnforceEapForDevice { get; private set; }

        public Guid ClientID { get; private set; }

        public string UserIdentity { get; private set; }

        public string UpdateServiceUrl { get; private set; }
    }
}
