/*
 * Queries an update service over HTTP on top of ServiceClientBase, which supplies Configuration
 * and SendAsync. GetUpdateManifest builds BaseUri/manifests with the client's identity in the
 * query string and parses the reply into an UpdateManifest. GetLatestInstaller builds
 * BaseUri/installers/ and returns the raw body. Both send through GetDownloadStream, which buffers
 * the response into a MemoryStream inside a task.
 */
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Updater.Entities;
using System.IO;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.Web;

namespace Sync.Common.ServiceClients.Update.Impl
{
    public class UpdateServiceClient : ServiceClientBase<UpdateServiceClientConfiguration>, IUpdateServiceClient
    {
        private const string Manifests = "manifests";
        private const string Installers = "installers";

        public UpdateServiceClient(IRequestLogger requestLogger) : base(requestLogger)
        {
        }
        public Task<UpdateManifest> GetUpdateManifest(UpdateManifestsRequestParams updateManifestsRequestParams)
        {
            var uriBuilder = new System.UriBuilder(string.Format("{0}/{1}", Configuration.BaseUri, Manifests));
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query["os_type"] = updateManifestsRequestParams.OSType;
            query["os_version"] = updateManifestsRequestParams.OSVersion;
            query["customization_id"] = updateManifestsRequestParams.CustomizationID;
            query["client_type"] = updateManifestsRequestParams.Type;
            // Lowercasing turns bool's "True"/"False" into "true"/"false".
            query["enforce_eap"] = updateManifestsRequestParams.EnforceEapForDevice.ToString().ToLowerInvariant();
            query["organization_id"] = updateManifestsRequestParams.OrganizationID.ToString();
            // A Guid renders here in its default hyphenated 36-character form.
            query["client_id"] = updateManifestsRequestParams.ClientID.ToString();
            query["user_identity"] = updateManifestsRequestParams.UserIdentity;

            // For a file URI the query is not attached, so the builder's path is requested as is.
            if (uriBuilder.Scheme != "file")
            {
                uriBuilder.Query = query.ToString();
            }

            var request = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);

            var operation = Task.Factory.StartNew<UpdateManifest>(() =>
            {
                // LoadManifest receives the configured accepted certificates along with the
                // buffered stream, which is disposed once it has been read.
                using (var downloadStream = GetDownloadStream(request))
                {
                    return UpdateManifest.LoadManifest(downloadStream, Configuration.AcceptedManifestsCertificates);
                }
            });
            return operation;
        }

        public Task<Stream> GetLatestInstaller(UpdateInstallersRequestParams updateInstallersRequestParams)
        {
            // The trailing slash gives a path such as base/installers/ before the query, unlike
            // the manifests URL.
            var uriBuilder = new System.UriBuilder(string.Format("{0}/{1}/", Configuration.BaseUri, Installers));
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query["customization_id"] = updateInstallersRequestParams.СustomizationID;
            query["client_type"] = updateInstallersRequestParams.ClientType;

            uriBuilder.Query = query.ToString();

            var request = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);

            var operation = Task.Factory.StartNew<Stream>(() =>
            {
                // The returned MemoryStream is not disposed here, so the caller owns it.
                return GetDownloadStream(request);
            });

            return operation;
        }

        protected override void SetDefaultAcceptHeader(HttpClient client)
        {
            client.DefaultRequestHeaders.Accept.Clear();
        }

        private Stream GetDownloadStream(HttpRequestMessage request)
        {
            // Copying into memory lets the response be disposed when the using block ends while
            // the data stays readable. A null content stream throws and faults the calling task.
            Stream result = new MemoryStream();
            using (var response = SendAsync(request).Await())
            {
                var downloadStream = response.Content.ReadAsStreamAsync().Await();
                if (downloadStream != null)
                {
                    downloadStream.CopyTo(result);
                }
                else
                {
                    throw new System.InvalidOperationException("Failed to download file");
                }
            }
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Returns no JSON formatter, since both requests read their bodies as raw streams.
        /// </summary>
        protected override JsonMediaTypeFormatter CreateFormatter()
        {
            return null;
        }
    }
}
