/*
 * Creates service clients. Covariance lets one factory stand in for a factory of a base client
 * type.
 */
namespace Sync.Common.ServiceClients.Common
{
    public interface IServiceClientFactory<out TServiceClient>
    {
        TServiceClient Create();
    }
}
