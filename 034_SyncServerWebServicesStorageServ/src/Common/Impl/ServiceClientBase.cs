using System;
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// Base of the service clients: it gives each request the client id, user agent, timeout and keep-alive
    /// period of the client's configuration, the current token and the invalid-token handler, and the trace
    /// file manager, then runs it.
    /// </summary>
    public abstract class ServiceClientBase
    {
        private readonly IRequestTraceFileManager requestTraceFileManager;
        private readonly InvalidRequestTokenHandler invalidTokenHandler;

        protected ServiceClientBase(IAuthTokenManager authTokenManager, IServiceClientConfigurationManager configurationManager, IRequestTraceFileManager requestTraceFileManager)
        {
            Guard.NotNull(authTokenManager, "authTokenManager");
            Guard.NotNull(configurationManager, "configurationManager");

            AuthTokenManager = authTokenManager;
            ConfigurationManager = configurationManager;
            this.requestTraceFileManager = requestTraceFileManager;
            invalidTokenHandler = new InvalidRequestTokenHandler(authTokenManager);
        }

        protected IAuthTokenManager AuthTokenManager { get; private set; }

        protected IServiceClientConfigurationManager ConfigurationManager { get; private set; }

        protected abstract ServiceClientConfiguration Configuration { get; }

        /// <summary>
        /// Runs the request and reads its whole response.
        /// </summary>
        protected ServerResponse<T> ExecuteRequest<T>(IRequest<T> request)
        {
            using (Response<T> response = BeginExecuteRequest(request))
            {
                return response.Result;
            }
        }

        /// <summary>
        /// Prepares the request; the caller reads the result and disposes the response when done.
        /// </summary>
        protected Response<T> BeginExecuteRequest<T>(IRequest<T> request)
        {
            Guard.NotNull(request, "request");

            ServiceClientConfiguration configuration = Configuration;
            if (configuration.ClientInfo != null)
            {
                request.ClientID = configuration.ClientInfo.ID;
                request.UserAgent = configuration.ClientInfo.UserAgent;
            }

            // A timeout that was never set leaves the request's default.
            request.Timeout = configuration.RequestTimeout > TimeSpan.Zero ? configuration.RequestTimeout : (TimeSpan?)null;
            request.KeepAlivePeriod = configuration.KeepAlivePeriod;

            var requestWithToken = request as IRequestWithToken<T>;
            if (requestWithToken != null)
            {
                requestWithToken.Token = AuthTokenManager.CurrentToken;
                requestWithToken.InvalidTokenHandler = invalidTokenHandler;
            }

            var traceableRequest = request as IRequestTraceableToFile;
            if (traceableRequest != null && requestTraceFileManager != null)
            {
                traceableRequest.ConfigureTrace(requestTraceFileManager);
            }

            return request.Execute();
        }
    }
}
