using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Configuration of the signed-in user.
    /// </summary>
    public sealed class UserConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserConfiguration"/> class.
        /// </summary>
        /// <param name="userID">The user identifier.</param>
        /// <param name="userName">The user name (e-mail).</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="unifiedLoginExternalUrls">URLs to redirect to after successful unified login.</param>
        /// <param name="organizationId">The organization identifier, when known.</param>
        /// <param name="contactType">The user type, when known.</param>
        public UserConfiguration(GuidIdentity userID, string userName, Credentials credentials, string displayName, UnifiedLoginExternalUrls unifiedLoginExternalUrls, int? organizationId = null, ContactType? contactType = null)
        {
            UserID = userID;
            UserName = userName;
            Credentials = credentials;
            DisplayName = displayName;
            UnifiedLoginExternalUrls = unifiedLoginExternalUrls;
            OrganizationId = organizationId;
            ContactType = contactType;
        }

        /// <summary>
        /// Gets the user identifier.
        /// </summary>
        public GuidIdentity UserID { get; private set; }

        /// <summary>
        /// Gets the user name (e-mail).
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        public Credentials Credentials { get; private set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the URLs to redirect to after successful unified login.
        /// </summary>
        public UnifiedLoginExternalUrls UnifiedLoginExternalUrls { get; private set; }

        /// <summary>
        /// Gets the organization identifier.
        /// </summary>
        public int? OrganizationId { get; private set; }

        /// <summary>
        /// Gets the user type.
        /// </summary>
        public ContactType? ContactType { get; private set; }
    }
}
