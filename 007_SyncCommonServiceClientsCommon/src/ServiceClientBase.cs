/*
 * Base for typed service clients: a derived client calls Initialize once with its configuration,
 * which builds the JSON formatter and an HttpClient, and then uses the protected Get, Put, Patch,
 * Post and Delete helpers. Each request passes the error handler, then the logging handler, then
 * the HttpClientHandler, so a failed response is logged before it becomes an exception. Every send
 * adds a fresh X-Request-ID header, and the typed overloads read the response body with the same
 * formatter that writes request bodies.
 */
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Sync.Common.Contracts;
using Sync.Common.ServiceClients.Common.Converters;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.Common.Utils;

namespace Sync.Common.ServiceClients.Common
{
    public abstract class ServiceClientBase<TConfiguration> : IServiceClientInitializer<TConfiguration>
        where TConfiguration : ServiceClientConfiguration
    {
        private const string RequestIdHeader = "X-Request-ID";
        private const string JsonMediaType = "application/json";

        /// <summary>
        /// One shared PATCH method instance built from its name, reused by every PatchAsync call.
        /// </summary>
        private static readonly HttpMethod PatchMethod = new HttpMethod("PATCH");

        private readonly IRequestLogger requestLogger;
        /// <summary>
        /// Null until Initialize runs; SendAsync throws InvalidOperationException while it is null.
        /// </summary>
        private HttpClient httpClient;

        protected ServiceClientBase(IRequestLogger requestLogger)
        {
            Guard.NotNull(requestLogger, "requestLogger");

            this.requestLogger = requestLogger;
        }

        protected TConfiguration Configuration { get; private set; }

        protected JsonMediaTypeFormatter Formatter { get; private set; }

        /// <summary>
        /// Configuration must be assigned before CreateHttpClient runs, because that method reads
        /// the proxy, base URI, timeout and user agent from it.
        /// </summary>
        public void Initialize(TConfiguration configuration)
        {
            Guard.NotNull(configuration, "configuration");

            this.Configuration = configuration;
            this.Formatter = CreateFormatter();
            this.httpClient = CreateHttpClient();
        }

        #region Overridables

        /// <summary>
        /// Overrides may start from this formatter and add settings; the identity converter is
        /// registered on every formatter this method returns.
        /// </summary>
        protected virtual JsonMediaTypeFormatter CreateFormatter()
        {
            var formatter = new JsonMediaTypeFormatter();
            formatter.SerializerSettings.Converters.Add(new IdentityJsonConverter());

            return formatter;
        }

        protected virtual ServiceErrorHandler CreateErrorHandler()
        {
            return new ServiceErrorHandler();
        }

        protected virtual HttpClient CreateHttpClient()
        {
            var errorHandler = CreateErrorHandler();
            var loggingHandler = new RequestLoggingHandler(requestLogger);
            var clientHandler = new HttpClientHandler();
            // Without a configured proxy the handler keeps its default proxy settings.
            if (Configuration.Proxy != null)
            {
                clientHandler.Proxy = Configuration.Proxy;
            }
            // Chain order is error handler, logging handler, client handler: the error handler
            // sees each response only after the logging handler has logged it.
            errorHandler.InnerHandler = loggingHandler;
            loggingHandler.InnerHandler = clientHandler;

            // relative request URIs are resolved below the base path only when it ends with a slash
            var baseUri = Configuration.BaseUri.AbsoluteUri;
            // Example: a base path /api becomes /api/, so the relative URI users/1 resolves to
            // /api/users/1 rather than /users/1.
            var client = new HttpClient(errorHandler)
            {
                BaseAddress = new Uri(baseUri.EndsWith("/") ? baseUri : baseUri + "/"),
                Timeout = Configuration.Timeout
            };
            // ParseAdd throws when the configured user agent text cannot be parsed as a User-Agent
            // value.
            client.DefaultRequestHeaders.UserAgent.ParseAdd(Configuration.UserAgent);
            SetDefaultAcceptHeader(client);

            return client;
        }

        /// <summary>
        /// Cleared first so that only application/json is sent; overrides can accept other media
        /// types.
        /// </summary>
        protected virtual void SetDefaultAcceptHeader(HttpClient client)
        {
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));
        }

        #endregion

        #region Requests

        protected HttpRequestMessage CreateRequestMessage(HttpMethod method, string requestUri)
        {
            return new HttpRequestMessage(method, requestUri);
        }

        /// <summary>
        /// ObjectContent serializes the value with the given formatter when the content is sent,
        /// not when the request is built.
        /// </summary>
        protected HttpRequestMessage CreateRequestWithValue<T>(HttpMethod method, string requestUri, T value, MediaTypeFormatter formatter)
        {
            var request = CreateRequestMessage(method, requestUri);
            request.Content = new ObjectContent<T>(value, formatter);

            return request;
        }

        protected Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            Guard.NotNull(request, "request");

            if (httpClient == null)
            {
                throw new InvalidOperationException("Service client is not initialized.");
            }

            // A new 32-hex-digit ID on every call; the logging handler finds this header and logs
            // it as the request ID.
            request.Headers.Add(RequestIdHeader, Guid.NewGuid().ToString("N"));

            return httpClient.SendAsync(request);
        }

        protected Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            return SendAsync(CreateRequestMessage(HttpMethod.Get, requestUri));
        }

        /// <summary>
        /// A failed status never reaches the read: the error handler throws first, so the task
        /// faults with the mapped exception instead.
        /// </summary>
        protected Task<TResult> GetAsync<TResult>(string requestUri)
        {
            return GetAsync(requestUri).ReadAsync<TResult>(Formatter);
        }

        protected Task<HttpResponseMessage> PutAsync<TValue>(string requestUri, TValue value)
        {
            return SendAsync(CreateRequestWithValue(HttpMethod.Put, requestUri, value, Formatter));
        }

        protected Task<HttpResponseMessage> PatchAsync<TValue>(string requestUri, TValue value)
        {
            return SendAsync(CreateRequestWithValue(PatchMethod, requestUri, value, Formatter));
        }

        protected Task<TResult> PatchAsync<TValue, TResult>(string requestUri, TValue value)
        {
            return PatchAsync(requestUri, value).ReadAsync<TResult>(Formatter);
        }

        protected Task<HttpResponseMessage> PostAsync<TValue>(string requestUri, TValue value)
        {
            return SendAsync(CreateRequestWithValue(HttpMethod.Post, requestUri, value, Formatter));
        }

        protected Task<TResult> PostAsync<TValue, TResult>(string requestUri, TValue value)
        {
            return PostAsync(requestUri, value).ReadAsync<TResult>(Formatter);
        }

        protected Task<HttpResponseMessage> DeleteAsync(string requestUri)
        {
            return SendAsync(CreateRequestMessage(HttpMethod.Delete, requestUri));
        }

        /// <summary>
        /// Creates an empty collection whose ToString() gives the URL-encoded query string.
        /// </summary>
        protected static NameValueCollection CreateQueryStringParameterCollection()
        {
            // Example: adding a=1 and b=x y and calling ToString gives a=1&b=x+y.
            return HttpUtility.ParseQueryString(string.Empty);
        }

        #endregion
    }
}
