/*
 * Specializes IServiceClientConfigurator to ServiceClientConfiguration, adding no members of its
 * own.
 */
using Sync.Common.ServiceClients.Common;

namespace Sync.Common.ServiceClients.PodAuth
{
    public interface IPodAuthServiceClientConfigurator : IServiceClientConfigurator<ServiceClientConfiguration>
    {
    }
}
