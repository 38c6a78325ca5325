/*
 * Extends the shared service client configuration with what metadata calls need: an organization
 * ID, the user identity, a token and a client ID. The base URI, timeout, user agent and optional
 * proxy are passed to the base constructor, and all values are fixed after construction.
 */
using System;
using System.Net;
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;
using Sync.Common.ServiceClients.Common;

namespace Sync.Common.ServiceClients.Metadata
{
    public class MetadataServiceClientConfiguration : ServiceClientConfiguration
    {
        public MetadataServiceClientConfiguration(Uri baseUri, TimeSpan timeout, string userAgent, long organizationID, Identity userIdentity, string token, string clientID, IWebProxy proxy = null)
            : base(baseUri, timeout, userAgent, proxy)
        {
            // Only the identity, token and client ID go through Guard checks; organizationID is
            // taken as given, and proxy defaults to null.
            Guard.NotNull(userIdentity, nameof(userIdentity));
            Guard.NotNullOrEmpty(token, nameof(token));
            Guard.NotNullOrEmpty(clientID, nameof(clientID));

            this.OrganizationID = organizationID;
            this.UserIdentity = userIdentity;
            this.Token = token;
            this.ClientID = clientID;
        }

        public long OrganizationID { get; private set; }

        public Identity UserIdentity { get; private set; }

        public string Token { get; private set; }

        public string ClientID { get; private set; }
    }
}
