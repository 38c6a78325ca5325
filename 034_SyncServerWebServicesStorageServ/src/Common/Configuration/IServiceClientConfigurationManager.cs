using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.ServiceClients.Update;
using System;

namespace Sync.Server.WebServices.StorageService.Client.Common.Configuration
{
    public interface IServiceClientConfigurationManager
    {
        ServiceClientConfiguration StorageServiceConfiguration { get; }

        ServiceClientConfiguration AuthServiceConfiguration { get; }

        ServiceClientConfiguration KmsConfiguration { get; }

        ServiceClientConfiguration DiagnosticServiceConfiguration { get; }

        ServiceClientConfiguration MessageBusConfiguration { get; }

        MetadataServiceClientConfiguration MetadataServiceConfiguration { get; }

        UpdateServiceClientConfiguration UpdateServiceClientConfiguration { get; }
    }

    public interface IServiceClientConfigurator
    {
        /// <summary>
        /// Sets uri of Auth service.
        /// </summary>
        /// <param name="authServiceUri">Uri of Auth service.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetAuthServiceUri(Uri authServiceUri);

        /// <summary>
        /// Sets uri of Storage service.
        /// </summary>
        /// <param name="storageServiceUri">Uri of Storage service.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetStorageServiceUri(Uri storageServiceUri);

        /// <summary>
        /// Sets uri of Kms service.
        /// </summary>
        /// <param name="kmsUri">Uri of Kms service.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetKmsUri(Uri kmsUri);

        /// <summary>
        /// Sets uri of Diagnostic service service.
        /// </summary>
        /// <param name="diagnosticServiceUri">Uri of Diagnostic service.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetDiagnosticServiceUri(Uri diagnosticServiceUri);

        /// <summary>
        /// Sets uri of Message Bus service.
        /// </summary>
        /// <param name="messageBusUri">Uri of Message Bus service.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetMessageBusUri(Uri messageBusUri);

        /// <summary>
        /// Sets uri of Metadata service.
        /// </summary>
        /// <param name="metadataServiceUri">Uri of Metadata service.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetMetadataServiceUri(Uri metadataServiceUri);

        /// <summary>
        /// Sets uri of Update service.
        /// </summary>
        /// <param name="updateServiceUri">Uri of Update service.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetUpdateServiceUri(Uri updateServiceUri);

        /// <summary>
        /// Sets id of customization.
        /// </summary>
        /// <param name="customizationID">Id of customization.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetCustomizationID(string customizationID);

        /// <summary>
        /// Sets info about client.
        /// </summary>
        /// <param name="clientInfo">Info about client.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetClientInfo(Sync.Common.Entities.Client clientInfo);

        /// <summary>
        /// Sets timeout of request.
        /// </summary>
        /// <param name="requestTimeout">Timeout of request.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetRequestTimeout(TimeSpan requestTimeout);

        /// <summary>
        /// Sets keep-alive period for request.
        /// </summary>
        /// <param name="requestKeepAlivePeriod">Period of keep-alive.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetRequestKeepAlivePeriod(TimeSpan requestKeepAlivePeriod);

        /// <summary>
        /// Sets id of organization.
        /// </summary>
        /// <param name="organizationID">Id of organization.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetOrganizationID(long organizationID);

        /// <summary>
        /// Sets identity of user.
        /// </summary>
        /// <param name="identity">Identity of user.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetUserIdentity(Sync.Common.Entities.Identities.Identity identity);

        /// <summary>
        /// Sets token of user.
        /// </summary>
        /// <param name="token">Token of user.</param>
        /// <returns>Configurator.</returns>
        IServiceClientConfigurator SetToken(string token);
    }
}
