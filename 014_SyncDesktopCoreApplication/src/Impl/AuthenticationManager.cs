/*
 * Obtains and refreshes access tokens through the pod auth service. AuthenticateWith picks a login
 * path by the runtime type of the credentials. Password credentials are first exchanged for an
 * access code and then for a token, and a one-time access code goes straight to the token request.
 * A stored token is reused unless half its lifetime has passed; then it is traded for a new access
 * code and token. GetAccessCode trades the current user's token for an access code. Service tasks
 * are unwrapped with Await(), so every method returns a plain result, and access-code requests go
 * through RetryHelper.
 */
using System;
using System.Linq;
using System.Net;

using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Exceptions;
using Sync.Common.ServiceClients.PodAuth;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Configuration;

using NLog;

using NLogLogger = NLog.Logger;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class AuthenticationManager : IAuthenticationManager, IAccessCodeProvider
    {
        private static readonly NLogLogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This lifetime is used when none is given: for password logins, and for a token refresh
        /// when the stored token has no ExpiresIn. 365 days is 31,536,000 seconds, which fits the
        /// int sent as TokenExpiresIn.
        /// </summary>
        private static readonly TimeSpan DefaultTokenExpirationPeriod = TimeSpan.FromDays(365);

        /// <summary>
        /// Password logins and refreshes request non-renewable tokens.
        /// </summary>
        private static readonly bool DefaultRequestRenewableTokens = false;

        private readonly IApplicationSettingsManager applicationSettingsManager;

        private readonly IClientInfoProvider clientInfoProvider;

        private readonly IConfigurationManager configurationManager;

        private readonly IServiceClientFactory<IPodAuthServiceClient> podAuthServiceClientFactory;

        public AuthenticationManager(
            IApplicationSettingsManager applicationSettingsManager, IClientInfoProvider clientInfoProvider, IConfigurationManager configurationManager, IServiceClientFactory<IPodAuthServiceClient> podAuthServiceClientFactory)
        {
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");
            Guard.NotNull(clientInfoProvider, "clientInfoProvider");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(podAuthServiceClientFactory, "podAuthServiceClientFactory");

            this.applicationSettingsManager = applicationSettingsManager;
            this.clientInfoProvider = clientInfoProvider;
            this.configurationManager = configurationManager;
            this.podAuthServiceClientFactory = podAuthServiceClientFactory;
        }

        public AuthenticationResult AuthenticateWith(Credentials credentials)
        {
            Guard.NotNull(credentials, "credentials");

            Logger.Info("Logging in (credential type: {0}).", credentials.GetType().Name);

            var client = this.clientInfoProvider.GetClientInfo();

            // Any other credential type reaches OtherwiseThrow, with the type's full name in the
            // message.
            return Switch<AuthenticationResult>.OnType(credentials)
                         .Case<TokenCredentials>(tokenCredentials => this.Login(tokenCredentials, client))
                         .Case<OneTimeAccessCodeCredentials>(codeCredentials => this.Login(codeCredentials, client))
                         .Case<PasswordCredentials>(passwordCredentials => this.Login(passwordCredentials, client))
                         .OtherwiseThrow(string.Format(
                             "Credentials of type '{0}' are not supported",
                             credentials.GetType()))
                         .Result;
        }

        /// <summary>
        /// Works only when the user in the current configuration holds TokenCredentials; users with
        /// any other kind of credentials get InvalidOperationException. The returned AccessCode is
        /// stamped with the current UTC time, and the service's ExpiresIn is read as seconds.
        /// </summary>
        public AccessCode GetAccessCode(TimeSpan tokenExpiration, bool isTokenRenewable)
        {
            var currentUser = this.configurationManager.CurrentConfiguration.User;
            var tokenCredentials = currentUser.Credentials as TokenCredentials;

            if (tokenCredentials == null)
            {
                throw new InvalidOperationException("Token credentials is not available for current user");
            }

            var podApiAccessCodeResponse = this.GetAccessCode(
                tokenCredentials.Token.Token,
                this.clientInfoProvider.GetClientInfo(),
                this.applicationSettingsManager.GetSettings().CustomizationID,
                tokenExpiration, isTokenRenewable);

            return new AccessCode(podApiAccessCodeResponse.Code, DateTimeOffset.UtcNow, TimeSpan.FromSeconds(podApiAccessCodeResponse.ExpiresIn));
        }

        /// <summary>
        /// A refresh is needed when either value is missing, or when more than half of the token's
        /// lifetime has passed. Example: ExpiresIn 3600 s and obtained 2000 s ago gives 2000 &gt;
        /// 1800, so the token is refreshed; at 1800 s the test 1800 &gt; 1800 is false, so the
        /// token is kept.
        /// </summary>
        private static bool IsRefreshTokenNeeded(AccessToken accessToken, DateTimeOffset currentTime)
        {
            if (!accessToken.ObtainedAt.HasValue || !accessToken.ExpiresIn.HasValue)
            {
                return true;
            }

            var timeFromTokenObtaining = currentTime - accessToken.ObtainedAt.Value;
            return timeFromTokenObtaining.TotalSeconds > (accessToken.ExpiresIn.Value.TotalSeconds / 2);
        }

        /// <summary>
        /// Two round trips: the NetworkCredential is traded for an access code using the default
        /// lifetime and renewability, then that code is traded for a token. ObtainedAt is set from
        /// the local clock after the response arrives.
        /// </summary>
        private AuthenticationResult Login(PasswordCredentials passwordCredentials, Client client)
        {
            var podApiAccessCodeResponse = this.GetAccessCode(
                passwordCredentials.InternalCredentials,
                client,
                this.applicationSettingsManager.GetSettings().CustomizationID,
                DefaultTokenExpirationPeriod,
                DefaultRequestRenewableTokens);

            // A new client is created for the token call; GetAccessCode creates its own.
            var authServiceClient = this.podAuthServiceClientFactory.Create();

            var response = authServiceClient.GetTokenAsync(
                new TokenRequest
                {
                    AccessCode = podApiAccessCodeResponse.Code,
                    ClientId = client.ID,
                    ClientType = client.Type,
                    ClientVersion = client.Version
                }).Await();

            var accessToken = new AccessToken(response.Token, DateTimeOffset.UtcNow, TimeSpan.FromSeconds(response.ExpiresIn));

            return new AuthenticationResult(accessToken);
        }

        /// <summary>
        /// A one-time access code skips the access-code request and goes straight to the token
        /// exchange.
        /// </summary>
        private AuthenticationResult Login(OneTimeAccessCodeCredentials oneTimeAccessCodeCredentials, Client client)
        {
            var authServiceClient = this.podAuthServiceClientFactory.Create();

            var response = authServiceClient.GetTokenAsync(
                new TokenRequest
                {
                    AccessCode = oneTimeAccessCodeCredentials.AccessCode,
                    ClientId = client.ID,
                    ClientType = client.Type,
                    ClientVersion = client.Version
                }).Await();

            var accessToken = new AccessToken(response.Token, DateTimeOffset.UtcNow, TimeSpan.FromSeconds(response.ExpiresIn));

            return new AuthenticationResult(accessToken);
        }

        /// <summary>
        /// A token still in the first half of its lifetime is returned as is, with no service call;
        /// otherwise a new token is obtained, and its lifetime counts from now.
        /// </summary>
        private AuthenticationResult Login(TokenCredentials tokenCredentials, Client client)
        {
            if (IsRefreshTokenNeeded(tokenCredentials.Token, DateTimeOffset.UtcNow))
            {
                var response = this.GetRefreshedAccessToken(tokenCredentials, client);
                var accessToken = new AccessToken(response.Token, DateTimeOffset.UtcNow, TimeSpan.FromSeconds(response.ExpiresIn));

                return new AuthenticationResult(accessToken);
            }

            return new AuthenticationResult(tokenCredentials.Token);
        }

        /// <summary>
        /// The stored token serves as the credential for a new access code. The code is requested
        /// with the old token's lifetime, or the default when it has none, and is then exchanged
        /// for the new token.
        /// </summary>
        private TokenResponse GetRefreshedAccessToken(TokenCredentials tokenCredentials, Client client)
        {
            var authServiceClient = this.podAuthServiceClientFactory.Create();
            var tokenExpiresIn = tokenCredentials.Token.ExpiresIn ?? DefaultTokenExpirationPeriod;

            var podApiAccessCodeResponse = this.GetAccessCode(
                tokenCredentials.Token.Token,
                client,
                this.applicationSettingsManager.GetSettings().CustomizationID,
                tokenExpiresIn,
                DefaultRequestRenewableTokens);

            var response = authServiceClient.GetTokenAsync(
                new TokenRequest
                {
                    AccessCode = podApiAccessCodeResponse.Code,
                    ClientId = client.ID,
                    ClientType = client.Type,
                    ClientVersion = client.Version
                }).Await();

            return response;
        }

        /// <summary>
        /// Sends the token string as the credentials. The request goes through RetryHelper with a
        /// count of 3, a one-second interval and a predicate that matches AuthenticationException.
        /// When the helper gives up with RetryAmountExceededException, the last collected exception
        /// is thrown in its place, so callers see the underlying error. TokenExpiresIn is truncated
        /// to whole seconds.
        /// </summary>
        private AccessCodeResponse GetAccessCode(string accessToken, Client client, string customizationId, TimeSpan tokenExpiresIn, bool renewableToken)
        {
            var authServiceClient = this.podAuthServiceClientFactory.Create();

            try
            {
                return RetryHelper.InvokeWithRetry(
                    () =>
                    authServiceClient.GetAccessCodeAsync(
                        new AccessCodeRequest<string>
                        {
                            Credentials = accessToken,
                            ClientId = client.ID,
                            ClientType = client.Type,
                            ClientVersion = client.Version,
                            CustomizationId = customizationId,
                            TokenExpiresIn = (int)tokenExpiresIn.TotalSeconds,
                            TokenIsRenewable = renewableToken,
                        }).Await(), 3, TimeSpan.FromSeconds(1), exception => exception as AuthenticationException != null);
            }
            catch (RetryAmountExceededException ex)
            {
                throw ex.InnerExceptions.Last();
            }
        }

        /// <summary>
        /// Same request and retry handling as the string overload, but the credentials are a
        /// NetworkCredential; this overload serves password logins.
        /// </summary>
        private AccessCodeResponse GetAccessCode(NetworkCredential networkCredential, Client client, string customizationId, TimeSpan tokenExpiresIn, bool renewableToken)
        {
            var authServiceClient = this.podAuthServiceClientFactory.Create();

            try
            {
                return RetryHelper.InvokeWithRetry(
                    () =>
                    authServiceClient.GetAccessCodeAsync(
                        new AccessCodeRequest<NetworkCredential>
                            {
                                Credentials = networkCredential,
                                ClientId = client.ID,
                                ClientType = client.Type,
                                ClientVersion = client.Version,
                                CustomizationId = customizationId,
                                TokenExpiresIn = (int)tokenExpiresIn.TotalSeconds,
                                TokenIsRenewable = renewableToken,
                            }).Await(), 3, TimeSpan.FromSeconds(1), exception => exception as AuthenticationException != null);
            }
            catch (RetryAmountExceededException ex)
            {
                throw ex.InnerExceptions.Last();
            }
        }
    }
}
