/*
 * Downloads an installer from the URL carried by a ProductUpdate and returns it as a rewound
 * in-memory stream. Each call builds its own HttpClient whose pipeline runs through
 * ServiceErrorHandler, then the logging handler, then a plain HttpClientHandler. The task disposes
 * that client once the body is copied.
 */
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Updater.Entities;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sync.Common.ServiceClients.Update.Impl
{
    public class InstallersStorageClient : IInstallersStorageClient
    {
        private readonly IRequestLogger requestLogger;
        private readonly InstallersStorageClientConfiguration configuration;

        protected const string RequestIdHeader = "X-Request-ID";

        public InstallersStorageClient(
            InstallersStorageClientConfiguration configuration,
            IRequestLogger requestLogger)
        {
            this.configuration = configuration;
            this.requestLogger = requestLogger;
        } 

        public Task<Stream> GetInstallerByProductUpdate(ProductUpdate productUpdate)
        {
            HttpClient httpClient = GetHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, productUpdate.Url);
            // Guid format "N" gives 32 hex digits without hyphens, so each download carries its
            // own id in this header.
            request.Headers.Add(RequestIdHeader, Guid.NewGuid().ToString("N"));            
            var operation = Task.Factory.StartNew<Stream>(() =>
            {
                // Buffering the whole body into memory lets the response and client be disposed
                // before the caller reads. A failure or a null content stream surfaces as a
                // faulted task.
                Stream result = new MemoryStream();
                using (httpClient)
                using (var response = httpClient.SendAsync(request).Await())
                {
                    var downloadStream = response.Content.ReadAsStreamAsync().Await();
                    if (downloadStream != null)
                    {
                        downloadStream.CopyTo(result);
                    }
                    else
                    { 
                        throw new InvalidOperationException("Failed to download file");
                    }
                }
                // The copy left the position at the end, so this rewinds it and the caller reads
                // from byte 0.
                result.Position = 0;
                return result;
            });

            return operation;
        }

        private HttpClient GetHttpClient()
        {
            var errorHandler = new ServiceErrorHandler();
            var loggingHandler = new InstallersServiceClientRequestLoggingHandler(requestLogger);
            var webRequestHandler = new HttpClientHandler();
            if (configuration.Proxy != null)
            {
                webRequestHandler.Proxy = configuration.Proxy;
            }
            // Chaining order matters: a request passes the error handler, then the logging
            // handler, then the network handler, and the response returns in reverse.
            errorHandler.InnerHandler = loggingHandler;
            loggingHandler.InnerHandler = webRequestHandler;
            var httpClient = new HttpClient(errorHandler)
            {
                Timeout = configuration.Timeout
            };
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(configuration.UserAgent);

            httpClient.DefaultRequestHeaders.Accept.Clear();
            return httpClient;
        }
    }
}
