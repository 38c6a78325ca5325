using Sync.Common.Entities;

namespace Sync.Desktop.Core.Configuration.Impl.Server
{
    /// <summary>
    /// This interface assists with the loading of service configuration.
    /// </summary>
    public interface IServiceConfigurationLoader
    {
        ServiceConfiguration LoadServiceConfiguration(string customizationId, PodConfigurationKey podConfigurationKey);
    }
}
