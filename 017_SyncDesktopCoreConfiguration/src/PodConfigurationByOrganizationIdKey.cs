using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Key implementation for getting <see cref="DesktopPodConfiguration"/> by organization id.
    /// </summary>
    public sealed class PodConfigurationByOrganizationIdKey : PodConfigurationKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PodConfigurationByOrganizationIdKey"/> class.
        /// </summary>
        /// <param name="organizationId">The organization identifier.</param>
        public PodConfigurationByOrganizationIdKey(int organizationId)
        {
            Guard.Requires(organizationId >= 0, "organizationId");
            this.OrganizationId = organizationId;
        }

        /// <summary>
        /// Organization id for desired <see cref="DesktopPodConfiguration"/>.
        /// </summary>
        public int OrganizationId { get; private set; }
    }
}
