/*
 * POST to the relative "token" path that trades either a user name and password or an existing
 * token for a new access token plus the endpoints of the user's services. Both public constructors
 * wrap the credential in an IAuthentication, Basic or Bearer, and pass it to one private
 * constructor, so the rest of the class sees only that interface. The JSON body carries lifetime
 * in seconds, renewability, customization ID and client ID. The reply's token is kept in Token,
 * and the rest becomes a LoginResponse.
 */
using System;
using System.IO;
using System.Net;
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.AuthService.Impl.Dto;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.AuthService.Impl
{
    public class LoginRequest : Request<LoginResponse>
    {
        /// <summary>
        /// Yields the Authorization header value; it is fixed at construction.
        /// </summary>
        private readonly IAuthentication authentication;

        public LoginRequest(Uri baseUri, TimeSpan tokenExpirationPeriod, bool createRenewableToken, string customizationID, NetworkCredential credentials)
            : this(baseUri, tokenExpirationPeriod, createRenewableToken, customizationID, (IAuthentication)new BasicAuthentication(credentials))
        {
        }

        public LoginRequest(Uri baseUri, TimeSpan tokenExpirationPeriod, bool createRenewableToken, string customizationID, string token)
            : this(baseUri, tokenExpirationPeriod, createRenewableToken, customizationID, (IAuthentication)new TokenAuthentication(token))
        {
        }

        private LoginRequest(Uri baseUri, TimeSpan tokenExpirationPeriod, bool createRenewableToken, string customizationID, IAuthentication authentication)
            : base(baseUri)
        {
            // A null or empty customization ID throws here; the credentials or token were already
            // checked when the authentication object was built in the constructor chain.
            Guard.NotNullOrEmpty(customizationID, "customizationID");

            TokenExpirationPeriod = tokenExpirationPeriod;
            CreateRenewableToken = createRenewableToken;
            CustomizationID = customizationID;
            this.authentication = authentication;
        }

        public string CustomizationID { get; set; }

        public TimeSpan TokenExpirationPeriod { get; private set; }

        public bool CreateRenewableToken { get; private set; }

        /// <summary>
        /// Null until ProcessResponse has run; then it holds the access token from the reply.
        /// </summary>
        public string Token { get; private set; }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        protected override string ContentType
        {
            get { return RequestContentType.Json; }
        }

        protected override TraceOptions TraceOptions
        {
            get { return TraceOptions.Headers | TraceOptions.RequestBody; }
        }

        protected override Uri GetUri()
        {
            return GetUriFromRelative("token");
        }

        protected override WebHeaderCollection GetHeaders()
        {
            var headers = base.GetHeaders();
            // The header comes from the credential given at construction: "Basic ..." for a user
            // name and password, "Bearer ..." for a token.
            headers.Add("Authorization", authentication.GetHeader());
            return headers;
        }

        protected override void WriteRequestBody(Stream stream)
        {
            JsonSerializationHelper.SerializeToStream(
                stream,
                new LoginRequestDto
                {
                    TokenExpirationPeriod = (long)TokenExpirationPeriod.TotalSeconds,
                    CreateRenewableToken = CreateRenewableToken,
                    CustomizationID = CustomizationID,
                    ClientID = ClientID.ToString()
                });
        }

        protected override LoginResponse ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            var responseDto = JsonSerializationHelper.DeserializeFromStream<LoginResponseDto>(responseStream);

            // The token is kept on the request for the caller to read, because LoginResponse does
            // not carry it.
            Token = responseDto.Token;

            // Each URL string goes through new Uri, which throws on a null or malformed value;
            // LoginResponse then rejects a null identity.
            return new LoginResponse(
                responseDto.UserIdentity,
                responseDto.OrganizationID,
                new Uri(responseDto.StorageServiceUrl),
                new Uri(responseDto.KmsUrl),
                new Uri(responseDto.MessageBusUrl),
                new Uri(responseDto.DiagnosticServiceUrl),
                new Uri(responseDto.WebAppUrl));
        }
    }
}
