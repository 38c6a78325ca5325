/*
 * Fetches encryption key information by id. The id is checked, wrapped in a GetFileKeyInfoRequest
 * built against the KMS base URI, and executed through the inherited ExecuteRequest. The result is
 * a typed response whose payload is a KmsKeyInfo.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.KmsService.Impl
{
	public class KmsServiceClient : ServiceClientBase, IKmsServiceClient
	{
		public KmsServiceClient(IAuthTokenManager authTokenManager, IServiceClientConfigurationManager configurationManager, IRequestTraceFileManager requestTraceFileManager)
			: base(authTokenManager, configurationManager, requestTraceFileManager)
		{
		}

		protected override ServiceClientConfiguration Configuration
		{
			// Selects the key service endpoint, so requests never go to the storage or message bus
			// URIs.
			get { return ConfigurationManager.KmsConfiguration; }
		}

		/// <summary>
		/// Gets a KmsKeyInfo object by id.
		/// </summary>
		/// <param name="id">Fetched id.</param>
		/// <returns>Server response with the key info object.</returns>
		public ServerResponse<KmsKeyInfo> GetKeyInfoByID(string id)
		{
			// The id is validated before any request object is built.
			Guard.NotNullOrEmpty(id, "id");

			// The type argument sets the payload type of the returned ServerResponse, so the
			// response is returned unchanged without unwrapping.
			var response = ExecuteRequest<KmsKeyInfo>(new GetFileKeyInfoRequest(Configuration.BaseUri, id));
			return response;
		}
	}
}
