using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Key implementation for getting <see cref="DesktopPodConfiguration"/> by user email.
    /// </summary>
    public sealed class PodConfigurationByUserEmailKey : PodConfigurationKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PodConfigurationByUserEmailKey"/> class.
        /// </summary>
        /// <param name="userEmail">The user email.</param>
        public PodConfigurationByUserEmailKey(string userEmail)
        {
            Guard.NotNullOrEmpty(userEmail, "userEmail");
            
            UserEmail = userEmail;
        }

        /// <summary>
        /// User email for the account to get <see cref="DesktopPodConfiguration"/> of.
        /// </summary>
        public string UserEmail { get; private set; }
    }
}
