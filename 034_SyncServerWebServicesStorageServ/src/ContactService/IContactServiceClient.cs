/*
 * Contract for user and contact calls: a parameterless user-info lookup, three calls that change a
 * user identified by Identity, and contact queries. Changing calls return an untyped
 * ServerResponse; lookups return typed results.
 */
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Paging;
using Sync.Common.Entities.Users;
using Sync.Server.WebServices.StorageService.Client.Common;

namespace Sync.Server.WebServices.StorageService.Client.ContactService
{
    public interface IContactServiceClient
    {
        UserInfo GetUserInfo();

        ServerResponse PatchUserDetails(Identity userIdentity, UserDetails userdetails);

        ServerResponse PatchUser(Identity userIdentity, string email, string displayName);

        ServerResponse RegisterExternalUserDetails(Identity userIdentity, ExternalUserDetails userdetails);

        /// <summary>
        /// Contacts are paged through ContactQuery and QueryResults, and each entry carries a
        /// permission level.
        /// </summary>
        ServerResponse<QueryResults<ContactWithPermissionLevel>> GetContacts(ContactQuery query);

        ServerResponse<Contact> GetContact(Identity contactIdentity);
    }
}
