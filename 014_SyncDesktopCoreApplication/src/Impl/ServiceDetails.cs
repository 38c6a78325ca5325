using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Services;

namespace Sync.Desktop.Core.Application.Impl
{
    /// <summary>
    /// Contains details of service in Application Layer.
    /// </summary>
    public class ServiceDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceDetails" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="autostart">Whether the service is started automatically.</param>
        public ServiceDetails(IService service, bool autostart)
        {
            Service = service;
            Autostart = autostart;
        }

        /// <summary>
        /// Gets the <see cref="IService"/>.
        /// </summary>
        /// <value>The service.</value>
        public IService Service { get; private set; }

        /// <summary>
        /// Gets or sets a value that determines whether service should be started automatically with <see cref="SyncEngineApplication"/>.
        /// </summary>
        /// <value>Auto start flag.</value>
        public bool Autostart { get; set; } 
    }
}
