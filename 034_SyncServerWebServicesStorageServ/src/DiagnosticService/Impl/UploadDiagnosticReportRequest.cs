/*
 * Uploads a diagnostic report as an HTTP PUT to report/ plus the URL-encoded file name, with the
 * caller's stream as the request body. The base Request calls the overrides below to pick the
 * method, build the URI, prepare the request and write the body.
 */
using System.IO;
using System.Threading;
using System.Web;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.DiagnosticService.Impl
{
    public class UploadDiagnosticReportRequest : Request<EmptyResponse>
    {
        private readonly CancellationToken cancellationToken;
        private readonly string fileName;

        private readonly Stream inputStream;

        public UploadDiagnosticReportRequest(System.Uri baseUri, string fileName, Stream inputStream, CancellationToken cancellationToken)
            : base(baseUri)
        {
            Guard.NotNull(inputStream, "inputStream");
            this.fileName = fileName;
            this.inputStream = inputStream;
            this.cancellationToken = cancellationToken;
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        protected override System.Uri GetUri()
        {
            // UrlEncode keeps the name inside one path segment; for example, "my log.txt" becomes
            // "my+log.txt".
            return GetUriFromRelative("report/" + HttpUtility.UrlEncode(fileName));
        }

        protected override void InitializeRequest(HttpWebRequestWrapper httpRequest)
        {
            base.InitializeRequest(httpRequest);
            // Length is the stream's total size, so the stream must support Length, and the body
            // written below has to supply that many bytes.
            httpRequest.ContentLength = inputStream.Length;
        }

        protected override void WriteRequestBody(Stream requestStream)
        {
            // The cancellation token given at construction is passed to the copy.
            inputStream.CopyTo(requestStream, cancellationToken);
        }
    }
}
