/*
 * Finds where a user, organization, link or pod lives by sending GET requests under the
 * locator/v1.0 path. Every lookup takes the same route: guard the arguments, build the relative
 * URI, add the customization header in CreateRequest, and send through the base class. It then
 * reads the body into LocatorResponseDto with Formatter and converts that DTO to a
 * LocatorResponse. Formatter is shaped by the CreateFormatter override, which decides how DTO
 * property names map to JSON field names.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Serialization;
using Sync.Common.Contracts;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.Common.Utils;
using Sync.Common.ServiceClients.Locator.Dtos;
using Sync.Common.ServiceClients.Locator.Entities;
using Sync.Common.Utils.Extensions;
using TaskExtensions = Sync.Common.ServiceClients.Common.Utils.TaskExtensions;

namespace Sync.Common.ServiceClients.Locator.Impl
{
	public class LocatorServiceClient : ServiceClientBase<ServiceClientConfiguration>, ILocatorServiceClient
	{
		public LocatorServiceClient(IRequestLogger requestLogger)
			: base(requestLogger)
		{ }

		public Task<LocatorResponse> GetLocationByEmailAsync(string customizationId, string email)
		{
			Guard.NotNull(customizationId, "customizationId");
			Guard.NotNull(email, "email");

			return SendAsync(CreateRequest(GetUserEmailUri(email), customizationId))
				.ReadAsync<LocatorResponseDto>(Formatter)
				.Then(result => result.ToEntity());
		}

		public Task<LocatorResponse> GetLocationByOrganizationIdAsync(string customizationId, int organizationId)
		{
			// The organization id is an int, so it cannot be null. Any value, including zero or a
			// negative number, is formatted into the path as is.
			Guard.NotNull(customizationId, "customizationId");

			return SendAsync(CreateRequest(GetOrgazanizationUri(organizationId), customizationId))
				.ReadAsync<LocatorResponseDto>(Formatter)
				.Then(result => result.ToEntity());
		}

		public Task<LocatorResponse> GetLocationByWebLinkIdAsync(string customizationId, string webLinkId)
		{
			Guard.NotNull(customizationId, "customizationId");
			Guard.NotNull(webLinkId, "webLinkId");

			return SendAsync(CreateRequest(GetWebLinksUri(webLinkId), customizationId))
				.ReadAsync<LocatorResponseDto>(Formatter)
				.Then(result => result.ToEntity());
		}

		public Task<LocatorResponse> GetLocationBySignupLinkIdAsync(string customizationId, string signupLinkId)
		{
			Guard.NotNull(customizationId, "customizationId");
			Guard.NotNull(signupLinkId, "signupLinkId");

			return SendAsync(CreateRequest(GetSignUpLinksUri(signupLinkId), customizationId))
				.ReadAsync<LocatorResponseDto>(Formatter)
				.Then(result => result.ToEntity());
		}

		public Task<LocatorResponse> GetLocationByPodIdAsync(string customizationId, string podId)
		{
			Guard.NotNull(customizationId, "customizationId");
			Guard.NotNull(podId, "podId");

			return SendAsync(CreateRequest(GetPodUri(podId), customizationId))
				.ReadAsync<LocatorResponseDto>(Formatter)
				.Then(result => result.ToEntity());
		}

		/// <summary>
		/// Starts from the base formatter and replaces only its contract resolver, so that the DTO
		/// properties bind to the field names the locator sends.
		/// </summary>
		protected override System.Net.Http.Formatting.JsonMediaTypeFormatter CreateFormatter()
		{
			var formatter = base.CreateFormatter();
			formatter.SerializerSettings.ContractResolver = new SnakeCasePropertyNamesContractResolver();
			return formatter;
		}

		private static string GetOrgazanizationUri(int organizationId)
		{
			// For organizationId 42 this yields locator/v1.0/organizations/42.
			return String.Format("{0}/organizations/{1}", GetLocatorUri(), organizationId);
		}

		private static string GetPodUri(string podId)
		{
			return GetLocatorUri() + "/pods/" + podId;
		}

		private static string GetWebLinksUri(string webLinkId)
		{
			return GetLocatorUri() + "/web_links/" + webLinkId;
		}

		private static string GetSignUpLinksUri(string signupLinkId)
		{
			return GetLocatorUri() + "/signup_links/" + signupLinkId;
		}

		private static string GetUserEmailUri(string userEmail)
		{
			return GetLocatorUri() + "/users/" + userEmail;
		}

		/// <summary>
		/// Every lookup path is built on this shared prefix, which has no leading slash.
		/// </summary>
		private static string GetLocatorUri()
		{
			return "locator/v1.0";
		}

		/// <summary>
		/// Builds the GET message through the base class and adds the customization id as an
		/// X-Customization-ID header. Headers.Add validates the value, so an id that is not a valid
		/// header value throws here.
		/// </summary>
		private HttpRequestMessage CreateRequest(string requestUri, string customizationId)
		{
			HttpRequestMessage request = CreateRequestMessage(HttpMethod.Get, requestUri);
			request.Headers.Add("X-Customization-ID", customizationId);
			return request;
		}
	}
}
