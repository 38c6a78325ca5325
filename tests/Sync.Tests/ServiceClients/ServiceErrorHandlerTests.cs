/*
 * Checks that ServiceErrorHandler, placed in front of a handler that returns one prepared
 * response, turns an error response into a ServiceException. The exception type is chosen by the
 * X-Error-Code header before the status: TokenExpired with 400 still gives
 * AuthenticationException, while 401 without a header gives it by status. The exception keeps the
 * header's value, or null when there is no header.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Exceptions;
using Xunit;

namespace Sync.Tests.ServiceClients
{
	public class ServiceErrorHandlerTests
	{
		[Theory]
		[InlineData(HttpStatusCode.Forbidden, "WipeRequested", typeof(WipeRequestedException))]
		[InlineData(HttpStatusCode.BadRequest, "TokenExpired", typeof(AuthenticationException))]
		[InlineData(HttpStatusCode.Unauthorized, null, typeof(AuthenticationException))]
		[InlineData(HttpStatusCode.Conflict, "AlreadyExists", typeof(ServiceException))]
		public void ErrorCodeDecidesBeforeStatus(HttpStatusCode status, string errorCode, Type expected)
		{
			var response = new HttpResponseMessage(status);
			if (errorCode != null)
			{
				response.Headers.Add("X-Error-Code", errorCode);
			}
			var client = new HttpClient(new ServiceErrorHandler { InnerHandler = new CannedHandler(response) });

			// ThrowsAny accepts subclasses; the exact type is compared afterwards.
			var error = Assert.ThrowsAny<ServiceException>(() => client.GetAsync("http://127.0.0.1/x").GetAwaiter().GetResult());

			Assert.Equal(expected, error.GetType());
			Assert.Equal(errorCode, error.ErrorCode);
		}

		private sealed class CannedHandler : HttpMessageHandler
		{
			private readonly HttpResponseMessage response;

			public CannedHandler(HttpResponseMessage response)
			{
				this.response = response;
			}

			protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
			{
				// Sets the request on the response, so the response carries its request the way
				// responses from HttpClientHandler do.
				response.RequestMessage = request;
				return Task.FromResult(response);
			}
		}
	}
}
