using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Key implementation for getting <see cref="DesktopPodConfiguration"/> by id.
    /// </summary>
    public sealed class PodConfigurationByIdKey : PodConfigurationKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PodConfigurationByIdKey"/> class.
        /// </summary>
        /// <param name="podId">The pod identifier.</param>
        public PodConfigurationByIdKey(string podId)
        {
            Guard.NotNullOrEmpty(podId, "podId");
            this.PodId = podId;
        }

        /// <summary>
        /// Unique identifier for desired <see cref="DesktopPodConfiguration"/>.
        /// </summary>
        public string PodId { get; private set; }
    }
}
