using Sync.Common.Contracts;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Locator;
using Sync.Common.ServiceClients.Locator.Entities;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Configuration.Impl.Server
{
    /// <summary>
    /// Loads the service configuration (the URLs of the pod's services) from the locator service.
    /// </summary>
    public class ServiceConfigurationLoader : IServiceConfigurationLoader
    {
        private readonly IServiceClientFactory<ILocatorServiceClient> locatorServiceClientFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceConfigurationLoader"/> class.
        /// </summary>
        /// <param name="locatorServiceClientFactory">Gives the locator service client, as configured at the time.</param>
        public ServiceConfigurationLoader(IServiceClientFactory<ILocatorServiceClient> locatorServiceClientFactory)
        {
            Guard.NotNull(locatorServiceClientFactory, "locatorServiceClientFactory");

            this.locatorServiceClientFactory = locatorServiceClientFactory;
        }

        /// <summary>
        /// Loads the configuration of the pod that the key names.
        /// </summary>
        /// <param name="customizationId">The customization identifier.</param>
        /// <param name="podConfigurationKey">The key of the pod: user e-mail, pod id or organization id.</param>
        /// <returns>The service configuration of the pod.</returns>
        public ServiceConfiguration LoadServiceConfiguration(string customizationId, PodConfigurationKey podConfigurationKey)
        {
            Guard.NotNull(podConfigurationKey, "podConfigurationKey");

            ILocatorServiceClient locatorServiceClient = locatorServiceClientFactory.Create();

            LocatorResponse locatorResponse = Switch<LocatorResponse>.OnType(podConfigurationKey)
                .Case<PodConfigurationByUserEmailKey>(key => locatorServiceClient.GetLocationByEmailAsync(customizationId, key.UserEmail).Await())
                .Case<PodConfigurationByIdKey>(key => locatorServiceClient.GetLocationByPodIdAsync(customizationId, key.PodId).Await())
                .Case<PodConfigurationByOrganizationIdKey>(key => locatorServiceClient.GetLocationByOrganizationIdAsync(customizationId, key.OrganizationId).Await())
                .Result;

            Pod pod = locatorResponse.Pod;

            return new ServiceConfiguration(
                pod.Id,
                pod.AuthServiceUrl,
                pod.DataServiceUrl,
                pod.MetadataServiceUrl,
                pod.StorageServiceUrl,
                pod.DiagnosticServiceUrl,
                pod.UpdateServiceUrl,
                pod.KmsUrl,
                pod.MessageBusUrl,
                pod.WebAppUrl);
        }
    }
}
