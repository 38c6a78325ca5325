/*
 * Checks that ServiceConfigurationLoader resolves a pod's service addresses through a locator
 * client aimed at the StorageServerFixture's base URI. The constructor initializes one locator
 * client and wraps it in a factory that hands out that same instance, so every lookup in a test
 * shares it. The first test looks up the fixture user's pod by email, then by the pod id it got
 * back, then by organization id, and expects matching addresses. The second test expects an email
 * the fixture does not know to raise NotFoundException.
 */
using System;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Exceptions;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.Locator;
using Sync.Common.ServiceClients.Locator.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl.Server;
using Sync.Tests.ServiceClients;
using Xunit;

namespace Sync.Tests.Configuration
{
    /// <summary>
    /// The pod's service URLs, loaded through the locator of the storage-server stand-in.
    /// </summary>
    public class ServiceConfigurationLoaderTests : IClassFixture<StorageServerFixture>
    {
        private const string CustomizationId = "default";

        private readonly ServiceConfigurationLoader loader;
        private readonly Uri root;

        public ServiceConfigurationLoaderTests(StorageServerFixture server)
        {
            var locator = new LocatorServiceClient(new NullRequestLogger());
            // The client is initialized before it is handed to the loader, so lookups go to the
            // fixture's base URI with a 30-second timeout.
            locator.Initialize(new ServiceClientConfiguration(server.BaseUri, TimeSpan.FromSeconds(30), "desktop/1.0"));
            loader = new ServiceConfigurationLoader(new LocatorFactory(locator));
            // Kept so the tests can compare the returned storage and metadata addresses with the
            // fixture's own address.
            root = server.BaseUri;
        }

        [Fact]
        public void ByUserEmail_PodIdAndOrganizationId_TheSamePod()
        {
            var byEmail = loader.LoadServiceConfiguration(CustomizationId, PodConfigurationKey.ByUserEmail(StorageServerFixture.UserEmail));
            // Uses the PodId from the email lookup, so this lookup only means something once the
            // first one has succeeded.
            var byPodId = loader.LoadServiceConfiguration(CustomizationId, PodConfigurationKey.ByPodId(byEmail.PodId));
            var byOrganization = loader.LoadServiceConfiguration(CustomizationId, PodConfigurationKey.ByOrganizationId(1));

            Assert.Equal(root, byEmail.StorageServiceUri);
            Assert.Equal(root, byEmail.MetadataServiceUri);
            // The message bus is the one address expected on another scheme, so only its scheme is
            // checked instead of comparing it with root.
            Assert.Equal("ws", byEmail.MessageBusUri.Scheme);
            Assert.Equal(byEmail.PodId, byPodId.PodId);
            Assert.Equal(byEmail.AuthServiceUri, byOrganization.AuthServiceUri);
        }

        [Fact]
        public void UnknownUser_NotFound()
        {
            Assert.Throws<NotFoundException>(() => loader.LoadServiceConfiguration(CustomizationId, PodConfigurationKey.ByUserEmail("nobody@example.com")));
        }

        /// <summary>
        /// Create returns the instance given to the constructor on every call, so the loader never
        /// builds a client of its own.
        /// </summary>
        private sealed class LocatorFactory : IServiceClientFactory<ILocatorServiceClient>
        {
            private readonly ILocatorServiceClient locator;

            public LocatorFactory(ILocatorServiceClient locator)
            {
                this.locator = locator;
            }

            public ILocatorServiceClient Create()
            {
                return locator;
            }
        }

        /// <summary>
        /// Discards every message, so the tests write no request log.
        /// </summary>
        private sealed class NullRequestLogger : IRequestLogger
        {
            public void Log(string message)
            {
            }
        }
    }
}
