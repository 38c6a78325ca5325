using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;

namespace Sync.Server.WebServices.StorageService.Client.ContactService
{
    /// <summary>
    /// What the service tells about the signed-in user.
    /// </summary>
    public class UserInfo
    {
        public UserInfo(GuidIdentity identity, string email, string displayName, int organizationID, ContactType type, string defaultKeyID)
        {
            Identity = identity;
            Email = email;
            DisplayName = displayName;
            OrganizationID = organizationID;
            Type = type;
            DefaultKeyID = defaultKeyID;
        }

        public GuidIdentity Identity { get; private set; }

        public string Email { get; private set; }

        public string DisplayName { get; private set; }

        public int OrganizationID { get; private set; }

        public ContactType Type { get; private set; }

        /// <summary>
        /// The id of the key that the user's uploads are encrypted with.
        /// </summary>
        public string DefaultKeyID { get; private set; }
    }
}
