/*
 * Immutable record of one client's update registration: client, user, organization, update service
 * URL and a timestamp. The setters are private, so every change goes through a Copy method. Each
 * copy builds a new instance and runs the constructor guards again.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Common.Entities {
    public class ClientUpdateInfo {
        public ClientUpdateInfo(Guid clientID, string userIdentity, string updateServiceUrl, long organizationID, DateTime timeStamp)
            :this(clientID, userIdentity, updateServiceUrl, organizationID) {
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Requires a non-empty userIdentity, a non-empty updateServiceUrl and an organizationID
        /// above zero. This overload leaves TimeStamp at default(DateTime), that is
        /// DateTime.MinValue.
        /// </summary>
        public ClientUpdateInfo(Guid clientID, string userIdentity, string updateServiceUrl, long organizationID) {
            Guard.NotNull(userIdentity, "userIdentity");
            Guard.NotNullOrEmpty(userIdentity, "userIdentity");
            Guard.NotNullOrEmpty(updateServiceUrl, "updateServiceUrl");
            Guard.Requires(organizationID > 0, "organizationID");

            ClientID = clientID;
            UserIdentity = userIdentity;
            UpdateServiceUrl = updateServiceUrl;
            OrganizationID = organizationID;
        }

        public Guid ClientID { get; private set; }
        public string UserIdentity { get; private set; }
        public long OrganizationID { get; private set; }
        public string UpdateServiceUrl { get; private set; }

        public DateTime TimeStamp { get; private set; }

        /// <summary>
        /// Returns a new instance; this one stays unchanged.
        /// </summary>
        public ClientUpdateInfo CopyWithTimeStamp(DateTime timeStamp) {
            return new ClientUpdateInfo(ClientID, UserIdentity, UpdateServiceUrl, OrganizationID, timeStamp);
        }

        public ClientUpdateInfo CopyWithUpdateServiceUrl(string updateServiceUrl) {
            return new ClientUpdateInfo(ClientID, UserIdentity, updateServiceUrl, OrganizationID, TimeStamp);
        }
    }
}
