/*
 * Lists the authentication providers that a locator reply can name.
 */
namespace Sync.Common.ServiceClients.Locator.Entities
{
	public enum AuthProvider
	{
		Internal = 0,
		Azure = 1
	}
}
