/*
 * Lazily creates and caches one locator service client for the most recent configuration.
 * Configure drops the cached client, so the next Create builds a new one from the new settings.
 * Create before any Configure throws InvalidOperationException. Neither method takes a lock.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.Locator;
using Sync.Common.ServiceClients.Locator.Impl;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class LocatorServiceClientManager : ILocatorServiceClientConfigurator, IServiceClientFactory<ILocatorServiceClient>
    {
        private readonly IRequestLogger requestLogger;

        private ServiceClientConfiguration serviceClientConfiguration;
        private ILocatorServiceClient locatorServiceClient;

        public LocatorServiceClientManager(IRequestLogger requestLogger)
        {
            Guard.NotNull(requestLogger, "requestLogger");
            this.requestLogger = requestLogger;
        }

        public void Configure(ServiceClientConfiguration configuration)
        {
            // The cache is cleared before the new configuration is stored. Passing null leaves the
            // manager unconfigured, so Create throws again.
            this.ResetCachedInstance();
            this.serviceClientConfiguration = configuration;
        }

        public ILocatorServiceClient Create()
        {
            if (this.locatorServiceClient == null)
            {
                if (this.serviceClientConfiguration == null)
                {
                    throw new InvalidOperationException("Service client is not configured yet");
                }

                // The client is initialized right after construction and before it is cached, so
                // every caller gets an initialized instance.
                this.locatorServiceClient = new LocatorServiceClient(requestLogger);
                this.locatorServiceClient.Initialize(this.serviceClientConfiguration);
            }

            return this.locatorServiceClient;
        }

        private void ResetCachedInstance()
        {
            this.locatorServiceClient = null;
        }
    }
}
