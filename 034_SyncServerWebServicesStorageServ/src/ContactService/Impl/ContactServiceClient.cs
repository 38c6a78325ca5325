/*
 * Serves user and contact queries against the storage service. Each supported call builds a
 * request on the storage configuration's base URI and runs it through the base class, which fills
 * in the client, token and trace settings and disposes the response afterwards. The remaining
 * interface members throw NotSupportedException before sending anything.
 */
using System;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Paging;
using Sync.Common.Entities.Users;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.ContactService.Impl
{
    /// <summary>
    /// Client of the storage service's user and contact calls. Only GetUserInfo and GetContacts are used by the
    /// application; the other calls are not supported by this client.
    /// </summary>
    public class ContactServiceClient : ServiceClientBase, IContactServiceClient
    {
        public ContactServiceClient(IAuthTokenManager authTokenManager, IServiceClientConfigurationManager configurationManager, IRequestTraceFileManager requestTraceFileManager)
            : base(authTokenManager, configurationManager, requestTraceFileManager)
        {
        }

        /// <summary>
        /// Looked up on each access rather than cached, so every request uses the manager's current
        /// storage configuration.
        /// </summary>
        protected override ServiceClientConfiguration Configuration
        {
            get { return ConfigurationManager.StorageServiceConfiguration; }
        }

        public UserInfo GetUserInfo()
        {
            // Only the data is returned; the revision that the response carries is dropped.
            return ExecuteRequest<UserInfo>(new GetUserInfoRequest(Configuration.BaseUri)).Data;
        }

        public ServerResponse PatchUserDetails(Identity userIdentity, UserDetails userdetails)
        {
            throw new NotSupportedException();
        }

        public ServerResponse PatchUser(Identity userIdentity, string email, string displayName)
        {
            throw new NotSupportedException();
        }

        public ServerResponse RegisterExternalUserDetails(Identity userIdentity, ExternalUserDetails userdetails)
        {
            throw new NotSupportedException();
        }

        public ServerResponse<QueryResults<ContactWithPermissionLevel>> GetContacts(ContactQuery query)
        {
            // Returns the whole response, so the caller gets the revision together with the page.
            return ExecuteRequest(new GetContactsRequest(Configuration.BaseUri, query));
        }

        public ServerResponse<Contact> GetContact(Identity contactIdentity)
        {
            throw new NotSupportedException();
        }
    }
}
