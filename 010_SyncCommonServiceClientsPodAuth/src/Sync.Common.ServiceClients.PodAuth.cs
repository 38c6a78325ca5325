/*
 * Wraps an HTTP authorization service behind typed calls. Request objects are checked, reduced to
 * wire DTOs and posted as JSON to one of three relative endpoints, each with its own Authorization
 * header. Client type and version travel in an X-User-Agent header rather than in the body. Each
 * call goes through CreateRequest, then SendAsync, then ReadAsync with the same Formatter, then a
 * ToEntity mapping from the response DTO to the public response type. GetTokenAsync sends
 * TokenRequest.AccessCode as a bearer credential, so a code returned by GetAccessCodeAsync can
 * feed that call.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using Newtonsoft.Json.Serialization;
using Sync.Common.Contracts;
using Sync.Common.ServiceClients.PodAuth.Dtos;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Dtos.Users;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.Common.Utils;
using Sync.Common.Utils.Extensions;
using TaskExtensions = System.Threading.Tasks.TaskExtensions;

namespace Sync.Common.ServiceClients.PodAuth
{
    /// <summary>
    /// TCredentials selects the client overload: a NetworkCredential yields a Basic header and a
    /// string yields a Bearer header. Credentials, ClientType and ClientVersion never reach the
    /// request body; they become headers.
    /// </summary>
    public class AccessCodeRequest<TCredentials> where TCredentials: class
    {
        public TCredentials Credentials { get; set; }
        public String CustomizationId { get; set; }
        public Guid ClientId { get; set; }
        public int? TokenExpiresIn { get; set; }
        public Boolean TokenIsRenewable { get; set; }
        public String ClientType { get; set; }
        public String ClientVersion { get; set; }
        
        /// <summary>
        /// Copies only the four fields the body carries; Credentials, ClientType and ClientVersion
        /// are sent as headers by the service client instead.
        /// </summary>
        public AccessCodeRequestDto ToDto()
        {
            return new AccessCodeRequestDto
            {
                CustomizationId = this.CustomizationId,
                TokenExpiresIn = this.TokenExpiresIn,
                ClientId = this.ClientId,
                TokenIsRenewable = this.TokenIsRenewable
            };
        }
    }
    /// <summary>
    /// Immutable result built by AccessCodeResponseDto.ToEntity; ExpiresIn is passed through as
    /// received.
    /// </summary>
    public class AccessCodeResponse 
    {
        public AccessCodeResponse(String code, int expiresIn)
        {
            Code = code;
            ExpiresIn = expiresIn;
        }

        public String Code { get; private set; }
        public int ExpiresIn { get; private set; }
    }

    public class TokenRequest
    {
        public String AccessCode { get; set; }
        public Guid ClientId { get; set; }
        public String ClientType { get; set; }
        public String ClientVersion { get; set; }

        /// <summary>
        /// ClientId is the only field copied, formatted with "D" as hyphenated 8-4-4-4-12 hex
        /// groups without braces. ClientType and ClientVersion go into X-User-Agent, so the DTO's
        /// own ClientType and ClientVersion are left unset.
        /// </summary>
        public TokenRequestDto ToDto()
        {
            return new TokenRequestDto()
                   {
                       ClientId = this.ClientId.ToString("D"),
                   };
        }
    }

    public class TokenResponse
    {
        public TokenResponse(string token, int expiresIn)
        {
            Token = token;
            ExpiresIn = expiresIn;
        }

        public string Token { get; private set; }
        public int ExpiresIn { get; private set; }

    }

    /// <summary>
    /// ExternalShareId and Password are not put in the body; GetWeblinkTokenAsync pairs them as the
    /// user name and password of a Basic header.
    /// </summary>
    public sealed class WeblinkTokenRequest
    {
        public Guid ClientId { get; set; }
        public string ClientType { get; set; }
        public string ClientVersion { get; set; }
        public string ExternalShareId { get; set; }
        public string Password { get; set; }
        public int? ExpiresIn { get; set; }
        public string AnonymousUserIdentity { get; set; }

        /// <summary>
        /// ClientId becomes a "D"-format string; ExpiresIn and AnonymousUserIdentity are copied as
        /// they are, nulls included.
        /// </summary>
        internal WeblinkTokenRequestDto ToDto()
        {
            return new WeblinkTokenRequestDto()
            {
                ClientId = this.ClientId.ToString("D"),
                ExpiresIn = this.ExpiresIn,
                AnonymousUserIdentity = this.AnonymousUserIdentity
            };
        }
    }
}

namespace Sync.Common.ServiceClients.PodAuth.Impl
{
    /// <summary>
    /// Builds on ServiceClientBase, which supplies SendAsync, CreateRequestWithValue and Formatter.
    /// This class adds the endpoint paths, the choice of headers and the formatter's contract
    /// resolver.
    /// </summary>
    public class PodAuthServiceClient : ServiceClientBase<ServiceClientConfiguration>, IPodAuthServiceClient
    {
        /// <summary>
        /// Relative paths; AccessCodeUri is used by both access-code helpers, and the other two by
        /// one helper each.
        /// </summary>
        private const String AccessCodeUri = "v3.0/code";
        private const String TokenUri = "v3.0/token";
        private const String WeblinkTokenUri = "v3.0/weblink_token";

        public PodAuthServiceClient(IRequestLogger requestLogger)
            : base(requestLogger)
        {
        }

        /// <summary>
        /// Guard checks run before anything is built, so a null field is caught before a request
        /// exists. The Basic header comes from the NetworkCredential, and ClientId travels only in
        /// the body, with no X-Client-ID header.
        /// </summary>
        public Task<AccessCodeResponse> GetAccessCodeAsync(AccessCodeRequest<NetworkCredential> accessCodeRequest)
        {
            Guard.NotNull(accessCodeRequest, "accessCodeRequest");
            Guard.NotNull(accessCodeRequest.Credentials, "Credentials");
            Guard.NotNull(accessCodeRequest.ClientType, "ClientType");
            Guard.NotNull(accessCodeRequest.ClientVersion, "ClientVersion");
            Guard.NotNull(accessCodeRequest.CustomizationId, "CustomizationId");

            return this.GetAccessCodeResponse(
                    accessCodeRequest.ToDto(),
                    AuthHeaderHelper.CreateBasicAuthHeader(accessCodeRequest.Credentials),
                    accessCodeRequest.ClientType,
                    accessCodeRequest.ClientVersion);
        }

        /// <summary>
        /// Makes the same checks as the NetworkCredential overload, but sends the string as a
        /// Bearer token. It calls the helper overload that takes clientId, so the client id is sent
        /// both in the body and as an X-Client-ID header.
        /// </summary>
        public Task<AccessCodeResponse> GetAccessCodeAsync(AccessCodeRequest<String> accessCodeRequest)
        {
            Guard.NotNull(accessCodeRequest, "accessCodeRequest");
            Guard.NotNull(accessCodeRequest.Credentials, "Credentials");
            Guard.NotNull(accessCodeRequest.ClientType, "ClientType");
            Guard.NotNull(accessCodeRequest.ClientVersion, "ClientVersion");
            Guard.NotNull(accessCodeRequest.CustomizationId, "CustomizationId");

            return this.GetAccessCodeResponse(
                    accessCodeRequest.ToDto(), 
                    AuthHeaderHelper.CreateBearerAuthHeader(accessCodeRequest.Credentials),
                    accessCodeRequest.ClientId,
                    accessCodeRequest.ClientType,
                    accessCodeRequest.ClientVersion);
        }

        /// <summary>
        /// AccessCode is required because it becomes the bearer credential; ClientId is not checked
        /// because Guid is a value type and cannot be null.
        /// </summary>
        public Task<TokenResponse> GetTokenAsync(TokenRequest tokenRequest)
        {
            Guard.NotNull(tokenRequest, "tokenRequest");
            Guard.NotNull(tokenRequest.AccessCode, "AccessCode");
            Guard.NotNull(tokenRequest.ClientType, "ClientType");
            Guard.NotNull(tokenRequest.ClientVersion, "ClientVersion");

            return this.GetTokenResponse(
                    tokenRequest.ToDto(),
                    AuthHeaderHelper.CreateBearerAuthHeader(tokenRequest.AccessCode), 
                    tokenRequest.ClientType, 
                    tokenRequest.ClientVersion);
        }

        /// <summary>
        /// Only the request object itself is checked before ExternalShareId and Password are
        /// wrapped in a NetworkCredential for the Basic header.
        /// </summary>
        public Task<TokenResponse> GetWeblinkTokenAsync(WeblinkTokenRequest tokenRequest)
        {
            Guard.NotNull(tokenRequest, "tokenRequest");

            return GetWeblinkTokenResponse(
                    tokenRequest.ToDto(),
                    AuthHeaderHelper.CreateBasicAuthHeader(new NetworkCredential(tokenRequest.ExternalShareId, tokenRequest.Password)),
                    tokenRequest.ClientType,
                    tokenRequest.ClientVersion);
        }

        #region overrides

        /// <summary>
        /// The returned formatter keeps the base settings except its contract resolver, which
        /// decides how DTO property names map to JSON field names.
        /// </summary>
        protected override JsonMediaTypeFormatter CreateFormatter()
        {
            var formatter = base.CreateFormatter();
            formatter.SerializerSettings.ContractResolver = new SnakeCasePropertyNamesContractResolver();

            return formatter;
        }

        #endregion


        #region private members

        /// <summary>
        /// Used by the NetworkCredential overload. Builds a POST to AccessCodeUri, adds
        /// X-User-Agent, then chains the send, a JSON read into AccessCodeResponseDto and the
        /// mapping to AccessCodeResponse.
        /// </summary>
        private Task<AccessCodeResponse> GetAccessCodeResponse(
                    AccessCodeRequestDto requestDto, 
                    AuthenticationHeaderValue authHeader,
                    String clientType,
                    String clientVersion)
        {
            HttpRequestMessage requestMessage = CreateRequest(
                HttpMethod.Post, AccessCodeUri,
                requestDto, authHeader);

            // The literal "\\" is a single backslash, so type "Desktop" and version "2.1" give
            // "Desktop\2.1". The header is added after CreateRequest has already set
            // Authorization.
            requestMessage.Headers.Add("X-User-Agent", clientType + "\\" + clientVersion);

            return
                SendAsync(requestMessage)
                    .ReadAsync<AccessCodeResponseDto>(Formatter)
                    .Then(result => result.ToEntity());
        }

        /// <summary>
        /// Follows the same flow as the overload above plus an X-Client-ID header; it is used only
        /// by the bearer overload.
        /// </summary>
        private Task<AccessCodeResponse> GetAccessCodeResponse(
                    AccessCodeRequestDto requestDto, 
                    AuthenticationHeaderValue authHeader,
                    Guid clientId,
                    String clientType,
                    String clientVersion)
        {
            HttpRequestMessage requestMessage = CreateRequest(
                HttpMethod.Post, AccessCodeUri,
                requestDto, authHeader);


            requestMessage.Headers.Add("X-User-Agent", clientType + "\\" + clientVersion);
            // "D" formats the Guid as 32 hex digits in hyphenated 8-4-4-4-12 groups without
            // braces.
            requestMessage.Headers.Add("X-Client-ID", clientId.ToString("D"));

            return
                SendAsync(requestMessage)
                    .ReadAsync<AccessCodeResponseDto>(Formatter)
                    .Then(result => result.ToEntity());
        }


        /// <summary>
        /// Posts the body to TokenUri; the response is read as TokenResponseDto and mapped to
        /// TokenResponse.
        /// </summary>
        private Task<TokenResponse> GetTokenResponse(
                    TokenRequestDto tokenRequestDto,
                    AuthenticationHeaderValue authHeader,
                    String clientType,
                    String clientVersion)
        {
            HttpRequestMessage requestMessage = CreateRequest(
                HttpMethod.Post, TokenUri,
                tokenRequestDto, authHeader);
            requestMessage.Headers.Add("X-User-Agent", clientType + "\\" + clientVersion);

            return
                SendAsync(requestMessage)
                    .ReadAsync<TokenResponseDto>(Formatter)
                    .Then(result => result.ToEntity());
        }

        /// <summary>
        /// Shares TokenResponseDto with GetTokenResponse, so both token endpoints are read as the
        /// same response shape.
        /// </summary>
        private Task<TokenResponse> GetWeblinkTokenResponse(
            WeblinkTokenRequestDto weblinkTokenRequestDto,
            AuthenticationHeaderValue authHeader,
            String clientType,
            String clientVersion)
        {
            HttpRequestMessage requestMessage = CreateRequest(
                HttpMethod.Post, WeblinkTokenUri,
                weblinkTokenRequestDto, authHeader);
            requestMessage.Headers.Add("X-User-Agent", clientType + "\\" + clientVersion);

            return
                SendAsync(requestMessage)
                    .ReadAsync<TokenResponseDto>(Formatter)
                    .Then(result => result.ToEntity());
        }

        /// <summary>
        /// The single place where a body is serialized with Formatter via the base class. The given
        /// auth header is then set on the returned request, replacing any Authorization value
        /// already there.
        /// </summary>
        private HttpRequestMessage CreateRequest<T>(HttpMethod method, string requestUri, T value, AuthenticationHeaderValue authHeader)
        {
            var req = CreateRequestWithValue(method, requestUri, value, Formatter);
            req.Headers.Authorization = authHeader;

            return req;
        }

        #endregion
    }
}

namespace Sync.Common.ServiceClients.PodAuth.Dtos
{
    /// <summary>
    /// Body of the POST to v3.0/code; property names reach the wire through the formatter's
    /// contract resolver, so renaming a property changes the JSON field.
    /// </summary>
    public class AccessCodeRequestDto
    {
        public String CustomizationId { get; set; }
        public int? TokenExpiresIn { get; set; }
        public Boolean TokenIsRenewable { get; set; }
        public Guid ClientId { get; set; }
    }

    /// <summary>
    /// Read from the v3.0/code response; Code and ExpiresIn are passed unchanged to
    /// AccessCodeResponse.
    /// </summary>
    public class AccessCodeResponseDto
    {
        public String Code { get; set; }
        public int ExpiresIn { get; set; }

        public AccessCodeResponse ToEntity()
        {
            return new AccessCodeResponse(Code, ExpiresIn);
        }
    }

    public class TokenRequestDto
    {
        public String ClientId { get; set; }
        public String ClientType { get; set; }
        public String ClientVersion { get; set; }
    }

    /// <summary>
    /// Used for both token endpoints; ToEntity keeps AccessToken and ExpiresIn, and User is not
    /// carried into TokenResponse.
    /// </summary>
    public class TokenResponseDto
    {
        public String AccessToken { get; set; }
        public int ExpiresIn { get; set; }
        public UserDto User { get; set; }

        public TokenResponse ToEntity()
        {
            return new TokenResponse(AccessToken, ExpiresIn);
        }
    }

    /// <summary>
    /// Body of the POST to v3.0/weblink_token; the share id and password are not in it, only in the
    /// Basic header.
    /// </summary>
    public class WeblinkTokenRequestDto
    {
        public int? ExpiresIn { get; set; }
        public String ClientId { get; set; }
        public String AnonymousUserIdentity { get; set; }
    }
}
