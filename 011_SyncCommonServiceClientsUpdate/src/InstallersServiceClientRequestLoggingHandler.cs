/*
 * Writes a response log entry with the request id, UTC time, elapsed request time, status line,
 * headers and body length, but never the body itself.
 */
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.Utils.Extensions;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Sync.Common.ServiceClients.Update
{
    public class InstallersServiceClientRequestLoggingHandler : RequestLoggingHandler
    {
        public InstallersServiceClientRequestLoggingHandler(IRequestLogger requestLogger) : base(requestLogger)
        {
        }

        protected override void DoLogResponse(HttpResponseMessage response, string content)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Response {0} {1} UTC", response.RequestMessage.Properties["RequestID"], DateTime.UtcNow);
            // RequestID and RequestStopwatch must already be in the request's Properties. A
            // missing key makes the dictionary indexer throw.
            var requestStopwatch = (Stopwatch)response.RequestMessage.Properties["RequestStopwatch"];
            stringBuilder.AppendLine("Request time: {0}", requestStopwatch.Elapsed);

            // Casting the status to int logs the number, for example 200 rather than OK.
            stringBuilder.AppendLine("HTTP/{0} {1} {2}", response.Version, (int) response.StatusCode, response.ReasonPhrase);
            AppendHeaders(stringBuilder, response.Headers);
                        
            stringBuilder.AppendLine("Recieved content with length:{0}", content.Length);

            RequestLogger.Log(stringBuilder.ToString());
        }
    }
}
