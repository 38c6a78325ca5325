/*
 * Distinguishes corporate clients from personal clients.
 */
namespace Sync.Common.Entities
{
	public enum ClientCategory
	{
		Corporate,
		Personal
	}
}
