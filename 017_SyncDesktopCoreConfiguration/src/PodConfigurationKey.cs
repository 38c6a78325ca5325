namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Class to use as a key for <see cref="DesktopPodConfiguration"/>.
    /// </summary>
    public abstract class PodConfigurationKey
    {
        /// <summary>
        /// Gets <see cref="DesktopPodConfiguration"/> by pod id.
        /// </summary>
        /// <param name="podId">The pod identifier.</param>
        /// <returns>New instance of <see cref="PodConfigurationByIdKey"/></returns>
        public static PodConfigurationByIdKey ByPodId(string podId)
        {
            return new PodConfigurationByIdKey(podId);
        }

        /// <summary>
        /// Gets <see cref="DesktopPodConfiguration"/> by user email.
        /// </summary>
        /// <param name="userEmail">The user email.</param>
        /// <returns>New instance of <see cref="PodConfigurationByUserEmailKey"/></returns>
        public static PodConfigurationByUserEmailKey ByUserEmail(string userEmail)
        {
            return new PodConfigurationByUserEmailKey(userEmail);
        }

        /// <summary>
        /// Gets <see cref="DesktopPodConfiguration"/> by organization id.
        /// </summary>
        /// <param name="organizationId">The organization id.</param>
        /// <returns>New instance of <see cref="PodConfigurationByOrganizationIdKey"/></returns>
        public static PodConfigurationByOrganizationIdKey ByOrganizationId(int organizationId)
        {
            return new PodConfigurationByOrganizationIdKey(organizationId);
        }
    }
}
