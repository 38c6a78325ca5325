/*
 * Wraps the authentication endpoints. Both Login overloads build a LoginRequest against the
 * auth-service base URI, carrying the token manager's expiration period, its renewable-token flag
 * and the configured customization ID. Each then goes through one private Login, which runs the
 * request and tells the token manager about the new token. GetAccessCode sends its own request and
 * returns only the string payload. Every request goes through the inherited ExecuteRequest, with
 * URIs taken from the Configuration override.
 */
using System;
using System.Net;
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.AuthService.Impl
{
    /// <summary>
    /// HTTP-based client for interacting with <see cref="AuthService"/> server service. 
    /// </summary>
    public class AuthServiceClient : ServiceClientBase, IAuthServiceClient
    {
        #region Constructors

        public AuthServiceClient(IAuthTokenManager authTokenManager, IServiceClientConfigurationManager configurationManager, IRequestTraceFileManager requestTraceFileManager)
            : base(authTokenManager, configurationManager, requestTraceFileManager)
        {
        }

        #endregion

        /// <summary>
        /// The <see cref="ServiceClientConfiguration"/> instance holding
        /// configuration settings for this instance.
        /// </summary>
        protected override ServiceClientConfiguration Configuration
        {
            // Selects the auth-service settings, so every BaseUri and CustomizationID read in this
            // class comes from that section rather than from the storage-service one.
            get { return ConfigurationManager.AuthServiceConfiguration; }
        }

        /// <summary>
        /// Executes a login request for the provided network credentials.
        /// </summary>
        /// <param name="credentials"></param>
        public LoginResponse Login(NetworkCredential credentials)
        {
            Guard.NotNull(credentials, "credentials");

            return Login(new LoginRequest(Configuration.BaseUri, AuthTokenManager.TokenExpirationPeriod, AuthTokenManager.CreateRenewableTokens, Configuration.CustomizationID, credentials));
        }

        /// <summary>
        /// Executes a login request for the provided authentication token.
        /// </summary>
        /// <param name="token"></param>
        public LoginResponse Login(string token)
        {
            Guard.NotNullOrEmpty(token, "token");

            return Login(new LoginRequest(Configuration.BaseUri, AuthTokenManager.TokenExpirationPeriod, AuthTokenManager.CreateRenewableTokens, Configuration.CustomizationID, token));
        }

        public string GetAccessCode(TimeSpan expirationPeriod)
        {
            // The expiration period is passed through unchecked, and the token manager is not
            // notified, since this request yields an access code rather than a sign-in token.
            return ExecuteRequest<string>(new GetAccessCodeRequest(Configuration.BaseUri, expirationPeriod)).Data;
        }

        private LoginResponse Login(LoginRequest request)
        {
            // OnTokenObtained runs only after ExecuteRequest returns without throwing. It receives
            // request.Token, read back from the request object, not anything taken from
            // serverResponse.
            ServerResponse<LoginResponse> serverResponse = ExecuteRequest<LoginResponse>(request);

            // Inform token manager that a new token was obtained.
            AuthTokenManager.OnTokenObtained(request.Token);

            return serverResponse.Data;
        }
    }
}
