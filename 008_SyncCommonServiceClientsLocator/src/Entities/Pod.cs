/*
 * Holds one pod's service endpoints as Uri values that are parsed once in the constructor and are
 * read-only afterwards. The id, the auth service URL and the web app URL are required. Every other
 * URL is optional and stays null when its string is null.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Common.ServiceClients.Locator.Entities
{
	public sealed class Pod
	{
		public Pod(string id, string authServiceUrl, string webAppUrl,
			string dataServiceUrl, string diagnosticServiceUrl , string kmsUrl,
			string messageBusUrl, string metadataServiceUrl, string storageServiceUrl, string updateServiceUrl)
		{
			Guard.NotNull(id, "id");
			Guard.NotNull(authServiceUrl, "authServiceUrl");
			Guard.NotNull(webAppUrl, "webAppUrl");

			Id = id;
			// The Uri string constructor needs an absolute URI, so a relative or malformed value
			// throws UriFormatException and no Pod is created.
			AuthServiceUrl = new Uri(authServiceUrl);
			WebAppUrl = new Uri(webAppUrl);
			// Only null counts as absent; any other string is parsed and must be a valid absolute
			// URI.
			DataServiceUrl = dataServiceUrl == null ? null : new Uri(dataServiceUrl);
			DiagnosticServiceUrl = diagnosticServiceUrl == null ? null : new Uri(diagnosticServiceUrl);
			KmsUrl = kmsUrl == null ? null : new Uri(kmsUrl);
			MessageBusUrl = messageBusUrl == null ? null : new Uri(messageBusUrl);
			MetadataServiceUrl = metadataServiceUrl == null ? null : new Uri(metadataServiceUrl);
			StorageServiceUrl = storageServiceUrl == null ? null : new Uri(storageServiceUrl);
			UpdateServiceUrl = updateServiceUrl == null ? null : new Uri(updateServiceUrl);
		}

		public string Id { get; }
		public Uri AuthServiceUrl { get; }
		public Uri WebAppUrl { get; }
		public Uri DataServiceUrl { get; }
		public Uri DiagnosticServiceUrl { get; }
		public Uri KmsUrl { get; }
		public Uri MessageBusUrl { get; }
		public Uri MetadataServiceUrl { get; }
		public Uri StorageServiceUrl { get; }
		public Uri UpdateServiceUrl { get; }
	}
}
