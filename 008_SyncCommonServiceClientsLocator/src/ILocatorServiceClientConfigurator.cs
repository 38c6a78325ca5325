/*
 * Specializes IServiceClientConfigurator to ServiceClientConfiguration and adds no members.
 */
using Sync.Common.ServiceClients.Common;

namespace Sync.Common.ServiceClients.Locator
{
	public interface ILocatorServiceClientConfigurator : IServiceClientConfigurator<ServiceClientConfiguration>
	{
	}
}
