/*
 * Reads the accesscode and pod_id query parameters of a unified login redirect URI into a response
 * whose properties cannot be set from outside; the private constructor leaves Parse as the only
 * way to create one.
 */
using System.Collections.Specialized;
using System.Net.Http;
using Sync.Common.Contracts;

namespace Sync.Desktop.Common.UI.UnifiedLogin
{
	public sealed class UnifiedLoginResponse
	{
		private static readonly string AccessCodeParameterName = "accesscode";
		private static readonly string PodIdParameterName = "pod_id";

		private UnifiedLoginResponse(string accessCode, string podId)
		{
			AccessCode = accessCode;
			PodId = podId;
		}

		public string AccessCode { get; private set; }
		public string PodId { get; private set; }

		public static UnifiedLoginResponse Parse(System.Uri unifiedLoginRedirectUri)
		{
			Guard.NotNull(unifiedLoginRedirectUri, "unifiedLoginRedirectUri");
			// A parameter missing from the query yields null, so either property can be null.
			NameValueCollection queryStringParameters = unifiedLoginRedirectUri.ParseQueryString();

			return new UnifiedLoginResponse(queryStringParameters[AccessCodeParameterName],
				queryStringParameters[PodIdParameterName]);
		}
	}
}
