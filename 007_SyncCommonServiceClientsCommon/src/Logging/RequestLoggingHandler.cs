/*
 * Sits in the HTTP handler chain and writes one log entry for each request before it is sent and
 * one for its response when it returns. The request ID and a started stopwatch are stored in the
 * request's Properties so the response entry, built from response.RequestMessage, shows the same
 * ID and the elapsed time. Header values are written joined by commas, except Authorization, whose
 * credentials are masked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.ServiceClients.Common.Logging
{
    /// <summary>
    /// Writes every request and its response (status, headers, content) to the request logger.
    /// </summary>
    public class RequestLoggingHandler : DelegatingHandler
    {
        private const string RequestIdHeader = "X-Request-ID";

        public RequestLoggingHandler(IRequestLogger requestLogger)
        {
            Guard.NotNull(requestLogger, "requestLogger");

            this.RequestLogger = requestLogger;
        }

        protected IRequestLogger RequestLogger { get; private set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            IEnumerable<string> requestIds;
            // Reuses the first X-Request-ID value when the caller already set one, as
            // ServiceClientBase does, and otherwise makes a 32-hex-digit GUID, so log entries
            // match the header actually sent.
            request.Properties["RequestID"] = request.Headers.TryGetValues(RequestIdHeader, out requestIds) ? requestIds.First() : Guid.NewGuid().ToString("N");
            request.Properties["RequestStopwatch"] = Stopwatch.StartNew();

            // A request without content passes null, and AppendContent then writes no header or
            // body section for it.
            DoLogRequest(request, request.Content == null ? null : await request.Content.ReadAsStringAsync().ConfigureAwait(false));

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // The body is read before DoLogResponse reads the stopwatch, so the logged request
            // time also includes reading the response content.
            DoLogResponse(response, response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            return response;
        }

        protected virtual void DoLogRequest(HttpRequestMessage request, string content)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Request {0} {1} UTC", request.Properties["RequestID"], DateTime.UtcNow);
            stringBuilder.AppendLine("{0} {1} HTTP/{2}", request.Method, request.RequestUri, request.Version);
            AppendHeaders(stringBuilder, request.Headers);
            AppendContent(stringBuilder, request.Content, content);

            RequestLogger.Log(stringBuilder.ToString());
        }

        protected virtual void DoLogResponse(HttpResponseMessage response, string content)
        {
            var stringBuilder = new StringBuilder();
            // Reads the ID and stopwatch that SendAsync stored, so it needs a response whose
            // request passed through this handler.
            stringBuilder.AppendLine("Response {0} {1} UTC", response.RequestMessage.Properties["RequestID"], DateTime.UtcNow);
            var requestStopwatch = (Stopwatch)response.RequestMessage.Properties["RequestStopwatch"];
            stringBuilder.AppendLine("Request time: {0}", requestStopwatch.Elapsed);

            stringBuilder.AppendLine("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
            AppendHeaders(stringBuilder, response.Headers);
            AppendContent(stringBuilder, response.Content, content);

            RequestLogger.Log(stringBuilder.ToString());
        }

        /// <summary>
        /// Used for request, response and content headers alike; for Authorization only the first
        /// value is used, so 'Bearer abc' is logged as 'Bearer ***'.
        /// </summary>
        protected static void AppendHeaders(StringBuilder stringBuilder, HttpHeaders headers)
        {
            foreach (var header in headers)
            {
                // credentials are not written to the log, only their scheme
                var value = header.Key == "Authorization"
                    ? header.Value.First().Split(' ')[0] + " ***"
                    : string.Join(", ", header.Value);
                stringBuilder.AppendLine("{0}: {1}", header.Key, value);
            }
        }

        /// <summary>
        /// Content headers such as Content-Type live on HttpContent rather than on the message, so
        /// they are written here, followed by a blank line and then the body, as in an HTTP
        /// message.
        /// </summary>
        private static void AppendContent(StringBuilder stringBuilder, HttpContent httpContent, string content)
        {
            if (httpContent != null)
            {
                AppendHeaders(stringBuilder, httpContent.Headers);
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(content);
            }
        }
    }
}
