using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.Auth.Impl.Dtos;
using Sync.Common.ServiceClients.Common.Dtos;
using Sync.Common.ServiceClients.Common.Utils;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.ServiceClients.Auth.Impl
{
	/// <summary>
	/// Implements IAuthServiceClient and relays all calls to API exposed by Auth Service.
	/// </summary>
	public class AuthServiceClient : ServiceClientBase<ServiceClientConfiguration>, IAuthServiceClient
	{
		#region Constants
		private const string TokenUri = "token";
		private const string AccessCodeUri = "code";
		#endregion

		#region Constructors
		/// <summary>
		/// Constructs instance of <see cref="AuthServiceClient"/> class based on the specified <paramref name="requestLogger"/>.
		/// </summary>
		/// <param name="requestLogger">Logger used by the service client</param>
		public AuthServiceClient(IRequestLogger requestLogger)
			: base(requestLogger)
		{
		}
		#endregion

		#region Login

		/// <summary>
		/// Submits Login request to Auth service.
		/// </summary>
		/// <param name="loginRequest">Model of request to login</param>
		/// <returns>Task that provides information on login request</returns>
		public Task<LoginResponse> LoginAsync(LoginRequest<NetworkCredential> loginRequest)
		{
			Guard.NotNull(loginRequest, "loginRequest");

			// The password credentials go to the service only in the Basic header. The DTO carries
			// the other request fields but never the credentials.
			return Login(loginRequest.ToDto(), AuthHeaderHelper.CreateBasicAuthHeader(loginRequest.Credentials));
		}

		/// <summary>
		/// Submits Login request to Auth service.
		/// </summary>
		/// <param name="loginRequest">Model of request to login</param>
		/// <returns>Task that provides information on login request</returns>
		public Task<LoginResponse> LoginAsync(LoginRequest<string> loginRequest)
		{
			Guard.NotNull(loginRequest, "loginRequest");

			// With the string overload, an existing token is sent as a Bearer header in place of a
			// username and password. Both overloads post to the same endpoint.
			return Login(loginRequest.ToDto(), AuthHeaderHelper.CreateBearerAuthHeader(loginRequest.Credentials));
		}

		private Task<LoginResponse> Login(LoginRequestDto requestDto, AuthenticationHeaderValue authHeader)
		{
			// Both login overloads post to the relative "token" path. That path is resolved
			// against the base address configured in ServiceClientBase.
			HttpRequestMessage request = CreateRequest(HttpMethod.Post, TokenUri, requestDto, authHeader);

			// The response body is deserialized into LoginResponseDto and then converted by
			// ToEntity. If a required field is missing or an address is malformed, the returned
			// task faults instead of completing.
			return SendAsync(request).ReadAsync<LoginResponseDto>(Formatter).Then(result => result.ToEntity());
		}

		#endregion

		#region GetAccessCode
		/// <summary>
		/// Submits GetAccessCode request to Auth service.
		/// </summary>
		/// <param name="token">Authorization token</param>
		/// <param name="expirationPeriod">Access code expiration period</param>
		/// <returns>Task that provides information access code</returns>
		public Task<AccessCode> GetAccessCodeAsync(string token, TimeSpan expirationPeriod)
		{
			// The parameter name passed to the guard is the TokenUri constant, which also holds
			// "token". Renaming that constant would change the name shown in the exception.
			Guard.NotNullOrEmpty(token, TokenUri);

			GetAccessCodeRequestDto requestDto = new GetAccessCodeRequestDto()
			                                     {
			                                     	ExpirationPeriod = (long)expirationPeriod.TotalSeconds
			                                     };
			AuthenticationHeaderValue authHeader = AuthHeaderHelper.CreateBearerAuthHeader(token);

			HttpRequestMessage request = CreateRequest(HttpMethod.Post, AccessCodeUri, requestDto, authHeader);

			return SendAsync(request).ReadAsync<AccessCodeDto>(Formatter).Then(result => result.ToEntity());
		}
		#endregion

		#region Utils
		private HttpRequestMessage CreateRequest<T>(HttpMethod method, string requestUri, T value, AuthenticationHeaderValue authHeader)
		{
			HttpRequestMessage request = CreateRequestWithValue(method, requestUri, value, Formatter);

			// The Authorization header is set only after the request has been built with its body.
			// Each call builds a new request, so headers never carry over between calls.
			request.Headers.Authorization = authHeader;

			return request;
		}
		#endregion
	}
}
