/*
 * Lazily creates and caches one pod auth service client for the configuration last given to
 * Configure. Each Configure call discards the cached client, so the next Create builds and
 * initializes a new one. Create throws InvalidOperationException while no configuration is stored.
 * Neither method takes a lock.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.PodAuth;
using Sync.Common.ServiceClients.PodAuth.Impl;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class PodAuthServiceClientManager : IPodAuthServiceClientConfigurator, IServiceClientFactory<IPodAuthServiceClient>
    {
        private readonly IRequestLogger requestLogger;

        private ServiceClientConfiguration serviceClientConfiguration;
        private IPodAuthServiceClient podAuthServiceClient;

        public PodAuthServiceClientManager(IRequestLogger requestLogger)
        {
            Guard.NotNull(requestLogger, "requestLogger");
            this.requestLogger = requestLogger;
        }

        public void Configure(ServiceClientConfiguration configuration)
        {
            // Clearing the cache first means a client built from the old configuration is never
            // handed out after reconfiguration.
            this.ResetCachedInstance();
            this.serviceClientConfiguration = configuration;
        }
        
        public IPodAuthServiceClient Create()
        {
            if (this.podAuthServiceClient == null)
            {
                if (this.serviceClientConfiguration == null)
                {
                    throw new InvalidOperationException("Service client is not configured yet");
                }
                
                // The client is initialized before it is cached, so every caller gets an
                // initialized instance.
                this.podAuthServiceClient = new PodAuthServiceClient(requestLogger);
                this.podAuthServiceClient.Initialize(this.serviceClientConfiguration);
            }

            return this.podAuthServiceClient;
        }

        private void ResetCachedInstance()
        {
            this.podAuthServiceClient = null;
        }
    }
}
