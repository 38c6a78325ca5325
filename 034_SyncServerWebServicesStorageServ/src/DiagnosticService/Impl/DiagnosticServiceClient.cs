/*
 * Uploads a named diagnostic artifact by streaming the caller's content to the diagnostic service.
 * The name and stream are checked, then wrapped together with a cancellation token in an
 * UploadDiagnosticReportRequest that runs through the inherited ExecuteRequest. The method returns
 * nothing, so the response status goes back to no caller.
 */
using System.IO;
using System.Threading;
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.DiagnosticService.Impl
{
	public class DiagnosticServiceClient : ServiceClientBase, IDiagnosticServiceClient
	{

		public DiagnosticServiceClient(IAuthTokenManager authTokenManager, IServiceClientConfigurationManager configurationManager, IRequestTraceFileManager requestTraceFileManager)
			: base(authTokenManager, configurationManager, requestTraceFileManager)
		{
		}

		protected override ServiceClientConfiguration Configuration
		{
			// Uploads go to the diagnostic service base URI, not to the storage endpoint.
			get { return ConfigurationManager.DiagnosticServiceConfiguration; }
		}

		/// <summary>
		/// Uploads a diagnostic report artifact
		/// </summary>
		/// <param name="name">Artifact name in server</param>
		/// <param name="stream">Stream source content</param>
		/// <param name="cancellationToken">Token to cancel the upload</param>
		public void UploadDiagnosticReport(string name, Stream stream, CancellationToken cancellationToken)
		{
			// The name becomes the artifact's name on the server, so an empty string is rejected
			// along with null.
			Guard.NotNullOrEmpty(name, "name");
			Guard.NotNull(stream, "stream");

			// The token is handed to the request, so cancellation is handled there. The
			// ServerResponse that ExecuteRequest returns is discarded.
			ExecuteRequest<EmptyResponse>(new UploadDiagnosticReportRequest(Configuration.BaseUri, name, stream, cancellationToken));
		}

	}
}
