/*
 * Gives the current user's identity, read from the item manager configuration.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using Sync.Common.Entities.Identities;

    internal sealed class UserIdentityProvider : IUserIdentityProvider
    {
        #region Fields

        private readonly IItemManagerConfigurationProvider itemManagerConfigurationProvider;

        #endregion

        #region Constructors and Destructors

        public UserIdentityProvider(IItemManagerConfigurationProvider itemManagerConfigurationProvider)
        {
            this.itemManagerConfigurationProvider = itemManagerConfigurationProvider;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads through the configuration provider on every access instead of caching, so each
        /// read uses whatever Configuration the provider holds at that moment.
        /// </summary>
        public GuidIdentity UserID
        {
            get
            {
                return this.itemManagerConfigurationProvider.Configuration.UserID;
            }
        }

        #endregion
    }
}
