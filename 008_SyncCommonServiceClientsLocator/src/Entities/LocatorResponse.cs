/*
 * Immutable result of a location lookup: a required pod, the auth provider, and a tenant id that
 * is not checked and may be null.
 */
using Sync.Common.Contracts;

namespace Sync.Common.ServiceClients.Locator.Entities
{
	public class LocatorResponse
	{
		public LocatorResponse(Pod pod, AuthProvider authProvider, string tenantId)
		{
			Guard.NotNull(pod, "pod");
			
			Pod = pod;
			Provider = authProvider;
			TenantId = tenantId;
		}

		public AuthProvider Provider { get; private set; }

		public Pod Pod { get; private set; }

		public string TenantId { get; private set; }
	}
}
