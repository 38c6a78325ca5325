/*
 * Initializes something from a configuration. Because the type parameter is contravariant, an
 * initializer for the base configuration also accepts derived configurations.
 */
namespace Sync.Common.ServiceClients.Common
{
    public interface IServiceClientInitializer<in TConfiguration> 
        where TConfiguration : ServiceClientConfiguration
    {
        void Initialize(TConfiguration configuration);
    }
}
