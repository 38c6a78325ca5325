/*
 * Collects connection settings through chained setters and builds a fresh configuration object for
 * a service on every property read. Setters and readers share one lock, so each configuration is
 * built from values read together. A configuration holds the values as they were at the moment of
 * the read; setters called later affect only configurations read afterwards. Settings that were
 * never set keep their defaults: null URIs and strings, a zero request timeout and organization
 * ID, and no client info.
 */
using System;
using System.Net;
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.ServiceClients.Update;

namespace Sync.Server.WebServices.StorageService.Client.Common.Configuration
{
    /// <summary>
    /// Keeps the settings given through <see cref="IServiceClientConfigurator"/> and gives each service its
    /// configuration built from them.
    /// </summary>
    public class DefaultServiceClientConfigurationManager : IServiceClientConfigurationManager, IServiceClientConfigurator
    {
        /// <summary>
        /// Guards every field below; both the setters and the configuration getters take this lock.
        /// </summary>
        private readonly object syncRoot = new object();

        private Uri authServiceUri;
        private Uri storageServiceUri;
        private Uri kmsUri;
        private Uri diagnosticServiceUri;
        private Uri messageBusUri;
        private Uri metadataServiceUri;
        private Uri updateServiceUri;
        private string customizationID;
        private Sync.Common.Entities.Client clientInfo;
        private TimeSpan requestTimeout;
        /// <summary>
        /// Starts as the idle time that ServicePointManager holds when the instance is created,
        /// converted from milliseconds. All other fields start at their type defaults.
        /// </summary>
        private TimeSpan requestKeepAlivePeriod = TimeSpan.FromMilliseconds(ServicePointManager.MaxServicePointIdleTime);
        private long organizationID;
        private Identity userIdentity;
        private string token;

        /// <summary>
        /// The five general services differ only in the base URI handed to CreateConfiguration. The
        /// metadata and update configurations are built separately below.
        /// </summary>
        public ServiceClientConfiguration StorageServiceConfiguration
        {
            get { return CreateConfiguration(storageServiceUri); }
        }

        public ServiceClientConfiguration AuthServiceConfiguration
        {
            get { return CreateConfiguration(authServiceUri); }
        }

        public ServiceClientConfiguration KmsConfiguration
        {
            get { return CreateConfiguration(kmsUri); }
        }

        public ServiceClientConfiguration DiagnosticServiceConfiguration
        {
            get { return CreateConfiguration(diagnosticServiceUri); }
        }

        public ServiceClientConfiguration MessageBusConfiguration
        {
            get { return CreateConfiguration(messageBusUri); }
        }

        public MetadataServiceClientConfiguration MetadataServiceConfiguration
        {
            get
            {
                lock (syncRoot)
                {
                    // Only this configuration carries the organization, user identity and token.
                    // The client ID is passed as a string, or as null while no client info is set.
                    return new MetadataServiceClientConfiguration(metadataServiceUri, requestTimeout, GetUserAgent(), organizationID, userIdentity, token, clientInfo != null ? clientInfo.ID.ToString() : null);
                }
            }
        }

        public UpdateServiceClientConfiguration UpdateServiceClientConfiguration
        {
            get
            {
                lock (syncRoot)
                {
                    // Carries only the URI, timeout and user agent, with no keep-alive period,
                    // client info or customization ID.
                    return new UpdateServiceClientConfiguration(updateServiceUri, requestTimeout, GetUserAgent(), null);
                }
            }
        }

        public IServiceClientConfigurator SetAuthServiceUri(Uri authServiceUri)
        {
            return Set(() => this.authServiceUri = authServiceUri);
        }

        public IServiceClientConfigurator SetStorageServiceUri(Uri storageServiceUri)
        {
            return Set(() => this.storageServiceUri = storageServiceUri);
        }

        public IServiceClientConfigurator SetKmsUri(Uri kmsUri)
        {
            return Set(() => this.kmsUri = kmsUri);
        }

        public IServiceClientConfigurator SetDiagnosticServiceUri(Uri diagnosticServiceUri)
        {
            return Set(() => this.diagnosticServiceUri = diagnosticServiceUri);
        }

        public IServiceClientConfigurator SetMessageBusUri(Uri messageBusUri)
        {
            return Set(() => this.messageBusUri = messageBusUri);
        }

        public IServiceClientConfigurator SetMetadataServiceUri(Uri metadataServiceUri)
        {
            return Set(() => this.metadataServiceUri = metadataServiceUri);
        }

        public IServiceClientConfigurator SetUpdateServiceUri(Uri updateServiceUri)
        {
            return Set(() => this.updateServiceUri = updateServiceUri);
        }

        public IServiceClientConfigurator SetCustomizationID(string customizationID)
        {
            return Set(() => this.customizationID = customizationID);
        }

        public IServiceClientConfigurator SetClientInfo(Sync.Common.Entities.Client clientInfo)
        {
            // Null is rejected here, so once client info is set it can be replaced but not
            // cleared.
            Guard.NotNull(clientInfo, "clientInfo");

            return Set(() => this.clientInfo = clientInfo);
        }

        public IServiceClientConfigurator SetRequestTimeout(TimeSpan requestTimeout)
        {
            // Any TimeSpan is stored as given; no range check is made.
            return Set(() => this.requestTimeout = requestTimeout);
        }

        public IServiceClientConfigurator SetRequestKeepAlivePeriod(TimeSpan requestKeepAlivePeriod)
        {
            return Set(() => this.requestKeepAlivePeriod = requestKeepAlivePeriod);
        }

        public IServiceClientConfigurator SetOrganizationID(long organizationID)
        {
            return Set(() => this.organizationID = organizationID);
        }

        public IServiceClientConfigurator SetUserIdentity(Identity identity)
        {
            return Set(() => this.userIdentity = identity);
        }

        public IServiceClientConfigurator SetToken(string token)
        {
            return Set(() => this.token = token);
        }

        /// <summary>
        /// Runs the assignment under the lock and returns this so that calls can chain, e.g.
        /// SetAuthServiceUri(a).SetRequestTimeout(t).
        /// </summary>
        private IServiceClientConfigurator Set(Action setter)
        {
            lock (syncRoot)
            {
                setter();
            }

            return this;
        }

        /// <summary>
        /// Reads clientInfo without locking; both of its callers already hold syncRoot when they
        /// call it.
        /// </summary>
        private string GetUserAgent()
        {
            return clientInfo != null ? clientInfo.UserAgent : null;
        }

        /// <summary>
        /// If the matching setter was never called, a null baseUri is passed on unchanged.
        /// </summary>
        private ServiceClientConfiguration CreateConfiguration(Uri baseUri)
        {
            lock (syncRoot)
            {
                return new ServiceClientConfiguration(baseUri, requestTimeout, requestKeepAlivePeriod, clientInfo, customizationID);
            }
        }
    }
}
