/*
 * Posts user feedback by wrapping it in a PostFeedbackRequest and executing it through the
 * inherited ExecuteRequest. The request targets the storage service configuration, because this
 * client has no endpoint of its own.
 */
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.FeedbackService.Impl
{
	public class FeedbackServiceClient : ServiceClientBase, IFeedbackServiceClient
	{

		public FeedbackServiceClient(IAuthTokenManager authTokenManager, IServiceClientConfigurationManager configurationManager, IRequestTraceFileManager requestTraceFileManager)
			: base(authTokenManager, configurationManager, requestTraceFileManager)
		{
		}

		protected override ServiceClientConfiguration Configuration
		{
			// Feedback shares the storage service base URI and has no separate configuration
			// entry.
			get { return ConfigurationManager.StorageServiceConfiguration; }
		}

		/// <summary>
		/// Posts a feedback to server
		/// </summary>
		/// <param name="feedback">Feedback to post</param>
		/// <returns>Server response</returns>
		public ServerResponse PostFeedback(Feedback feedback)
		{
			// A null feedback is rejected before the request is built.
			Guard.NotNull(feedback, "feedback");

			// No payload is expected back, so the caller sees only the status of the
			// ServerResponse.
			return ExecuteRequest<EmptyResponse>(new PostFeedbackRequest(Configuration.BaseUri, feedback));
		}   
	}
}
