/*
 * Wraps the device-status endpoints: GetClientStatus fetches the current client's status and
 * UpdateClient sends a changed client entity. Both go through the inherited ExecuteRequest, using
 * a URI taken from the Configuration override. No state is kept here, because authentication and
 * tracing are delegated to the objects handed to the base constructor.
 */
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.ClientService.Impl
{
    /// <summary>
    /// HTTP-based client for interacting with <see cref="ClientService"/> server service. 
    /// </summary>
    public class ClientServiceClient : ServiceClientBase, IClientServiceClient
    {
        #region Constructors

        public ClientServiceClient(IAuthTokenManager authTokenManager, IServiceClientConfigurationManager configurationManager, IRequestTraceFileManager requestTraceFileManager)
            : base(authTokenManager, configurationManager, requestTraceFileManager)
        {
        }

        #endregion

        #region Overrides of ServiceClientBase

        /// <summary>
        /// The <see cref="ServiceClientConfiguration"/> instance holding
        /// configuration settings for this instance.
        /// </summary>
        protected override ServiceClientConfiguration Configuration
        {
            // Points at the storage-service settings rather than a client-specific section, so
            // both requests share the storage service's base URI.
            get { return ConfigurationManager.StorageServiceConfiguration; }
        }

        #endregion

        /// <summary>
        /// Gets the status for the current client.
        /// </summary>
        public ClientStatus GetClientStatus()
        {
            return ExecuteRequest<ClientStatus>(new GetClientStatusRequest(Configuration.BaseUri)).Data;
        }

        /// <summary>
        /// Update the current client instance.
        /// </summary>
        /// <param name="client"></param>
        public void UpdateClient(Sync.Common.Entities.Client client)
        {
            Guard.NotNull(client, "client");

            // The EmptyResponse result is discarded and the method returns nothing, so a failure
            // can reach the caller only as an exception from ExecuteRequest.
            ExecuteRequest<EmptyResponse>(new UpdateClientRequest(Configuration.BaseUri, client));
        }
    }
}
