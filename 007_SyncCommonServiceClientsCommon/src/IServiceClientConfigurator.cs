/*
 * Applies settings to a client configuration. Because the type parameter is contravariant, a
 * configurator written for the base configuration also accepts derived configurations.
 */
namespace Sync.Common.ServiceClients.Common
{
    public interface IServiceClientConfigurator<in TServiceClientConfiguration>
        where TServiceClientConfiguration : ServiceClientConfiguration
    {
        void Configure(TServiceClientConfiguration configuration);
    }
}
