using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Configuration
{
	/// <summary>
	/// Sync services URIs based on credentials and host.
	/// </summary>
	public class ServiceConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceConfiguration"/> class.
		/// </summary>
		/// <param name="podId">The pod identifier.</param>
		/// <param name="authServiceUri">The auth service URI.</param>
		/// <param name="dataServiceUri">The data service URI.</param>
		/// <param name="metadataServiceUri">The meta data service URI.</param>
		/// <param name="storageServiceUri">The storage service URI.</param>
		/// <param name="diagnosticServiceUri">The diagnostic service URI.</param>
		/// <param name="updateServiceUri">The update service URI.</param>
		/// <param name="kmsUri">The KMS URI.</param>
		/// <param name="messageBusUri">The message bus URI.</param>
		/// <param name="webAppUri">The web app URI.</param>
		public ServiceConfiguration(string podId, Uri authServiceUri, Uri dataServiceUri, Uri metadataServiceUri, Uri storageServiceUri, Uri diagnosticServiceUri, Uri updateServiceUri, Uri kmsUri, Uri messageBusUri, Uri webAppUri)
		{
            Guard.NotNull(authServiceUri, "authServiceUri");
            Guard.NotNull(dataServiceUri, "dataServiceUri");
            Guard.NotNull(metadataServiceUri, "metadataServiceUri");
            Guard.NotNull(storageServiceUri, "storageServiceUri");
            Guard.NotNull(diagnosticServiceUri, "diagnosticServiceUri");
            Guard.NotNull(updateServiceUri, "updateServiceUri");
            Guard.NotNull(kmsUri, "kmsUri");
            Guard.NotNull(messageBusUri, "messageBusUri");
            Guard.NotNull(webAppUri, "webAppUri");

		    PodId = podId;
			AuthServiceUri = authServiceUri;
			DataServiceUri = dataServiceUri;
			MetadataServiceUri = metadataServiceUri;
			StorageServiceUri = storageServiceUri;
			DiagnosticServiceUri = diagnosticServiceUri;
			UpdateServiceUri = updateServiceUri;
            KmsUri = kmsUri;
            MessageBusUri = messageBusUri;
            WebAppUri = webAppUri;
		}

        /// <summary>
        /// Gets the pod id.
        /// </summary>
        public string PodId { get; private set; }

		/// <summary>
		/// Gets the authentication service URI.
		/// </summary>
        public Uri AuthServiceUri { get; private set; }

		/// <summary>
		/// Gets the data service URI.
		/// </summary>
        public Uri DataServiceUri { get; private set; }

		/// <summary>
		/// Gets the meta data service URI.
		/// </summary>
        public Uri MetadataServiceUri { get; private set; }

		/// <summary>
		/// Gets the storage service URI.
		/// </summary>
        public Uri StorageServiceUri { get; private set; }

		/// <summary>
		/// Gets the diagnostic service URI.
		/// </summary>
        public Uri DiagnosticServiceUri { get; private set; }
        
		/// <summary>
		/// Gets the update service URI.
		/// </summary>
        public Uri UpdateServiceUri { get; private set; }

	    /// <summary>
	    /// Gets the services KMS URI. 
	    /// </summary>
	    public Uri KmsUri { get; private set; }

	    /// <summary>
	    /// Gets the message bus URI.
	    /// </summary>
	    public Uri MessageBusUri { get; private set; }

        /// <summary>
        /// Gets the web app URI.
        /// </summary>
        public Uri WebAppUri { get; private set; }
	}
}
