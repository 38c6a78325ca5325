using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.ContactService;

namespace Sync.Desktop.Core.Configuration.Impl.Server
{
    /// <summary>
    /// Loads the configuration of the signed-in user from the contact service.
    /// </summary>
    public class UserConfigurationLoader : IUserConfigurationLoader
    {
        private readonly IContactServiceClient contactServiceClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserConfigurationLoader"/> class.
        /// </summary>
        /// <param name="contactServiceClient">The contact service client.</param>
        public UserConfigurationLoader(IContactServiceClient contactServiceClient)
        {
            Guard.NotNull(contactServiceClient, "contactServiceClient");

            this.contactServiceClient = contactServiceClient;
        }

        /// <summary>
        /// Loads the configuration of the user that the token was given to.
        /// </summary>
        /// <param name="tokenCredentials">The token credentials of the user.</param>
        /// <param name="unifiedLoginExternalUrls">URLs to redirect to after successful unified login.</param>
        /// <returns>The user configuration.</returns>
        public UserConfiguration LoadUserConfiguration(TokenCredentials tokenCredentials, UnifiedLoginExternalUrls unifiedLoginExternalUrls)
        {
            Guard.NotNull(tokenCredentials, "tokenCredentials");

            UserInfo userInfo = contactServiceClient.GetUserInfo();

            return new UserConfiguration(
                userInfo.Identity,
                userInfo.Email,
                tokenCredentials,
                userInfo.DisplayName,
                unifiedLoginExternalUrls,
                userInfo.OrganizationID,
                userInfo.Type);
        }
    }
}
