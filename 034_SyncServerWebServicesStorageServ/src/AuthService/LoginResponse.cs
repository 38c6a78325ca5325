/*
 * Result of a login: the user's identity, the organization ID, and the base URLs of the storage
 * service, Kms, message bus, diagnostic service and web app. The constructor rejects a null
 * identity or any null URL, so an instance built without an exception has all six references set.
 * The organization ID is an int and is not checked.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;
using System;

namespace Sync.Server.WebServices.StorageService.Client.AuthService
{
    public class LoginResponse
    {
        public LoginResponse(
            Identity userIdentity,
            int organizationID,
            Uri storageServiceUrl,
            Uri kmsUrl,
            Uri messageBusUrl,
            Uri diagnosticServiceUrl,
            Uri webAppUrl)
        {
            // Every check runs before any property is assigned.
            Guard.NotNull(userIdentity, "userIdentity");
            Guard.NotNull(storageServiceUrl, "storageServiceUrl");
            Guard.NotNull(kmsUrl, "kmsUrl");
            Guard.NotNull(messageBusUrl, "messageBusUrl");
            Guard.NotNull(diagnosticServiceUrl, "diagnosticServiceUrl");
            Guard.NotNull(webAppUrl, "webAppUrl");

            UserIdentity = userIdentity;
            OrganizationID = organizationID;
            StorageServiceUrl = storageServiceUrl;
            KmsUrl = kmsUrl;
            MessageBusUrl = messageBusUrl;
            DiagnosticServiceUrl = diagnosticServiceUrl;
            WebAppUrl = webAppUrl;
        }

        /// <summary>
        /// Private setters; values are set in the constructor only.
        /// </summary>
        public Identity UserIdentity { get; private set; }
        public int OrganizationID { get; private set; }
        public Uri StorageServiceUrl { get; private set; }
        public Uri KmsUrl { get; private set; }
        public Uri MessageBusUrl { get; private set; }
        public Uri DiagnosticServiceUrl { get; private set; }
        public Uri WebAppUrl { get; private set; }
    }
}
