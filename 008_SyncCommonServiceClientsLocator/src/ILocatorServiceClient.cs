/*
 * Declares lookups that find the pod, auth provider and tenant for a user email, an organization
 * id, a web link, a signup link or a pod id, each scoped by a customization id. It also inherits
 * IServiceClientInitializer for ServiceClientConfiguration.
 */
using System.Threading.Tasks;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Locator.Entities;

namespace Sync.Common.ServiceClients.Locator
{
	public interface ILocatorServiceClient : IServiceClientInitializer<ServiceClientConfiguration>
	{
		Task<LocatorResponse> GetLocationByEmailAsync(string customizationId, string email);
		Task<LocatorResponse> GetLocationByOrganizationIdAsync(string customizationId, int organizationId);
		Task<LocatorResponse> GetLocationByWebLinkIdAsync(string customizationId, string webLinkId);
		Task<LocatorResponse> GetLocationBySignupLinkIdAsync(string customizationId, string signupLinkId);
		Task<LocatorResponse> GetLocationByPodIdAsync(string customizationId, string podId);
	}
}
