/*
 * Sends a message-bus notification by wrapping the message info in a SendMessageRequest built
 * against the message bus base URI, then running it through the inherited ExecuteRequest. The
 * Configuration override is what points the shared base class at that endpoint. The constructor
 * only passes the token, configuration and trace managers on to the base.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.MessageService.Impl
{
    public class MessageServiceClient : ServiceClientBase, IMessageServiceClient
    {

        public MessageServiceClient(IAuthTokenManager authTokenManager, IServiceClientConfigurationManager configurationManager, IRequestTraceFileManager requestTraceFileManager)
            : base(authTokenManager, configurationManager, requestTraceFileManager)
        {
        }

        protected override ServiceClientConfiguration Configuration
        {
            // Every request this client builds takes its base URI from this configuration.
            get { return ConfigurationManager.MessageBusConfiguration; }
        }

        /// <summary>
        /// Sends a message to the message bus.
        /// </summary>
        /// <param name="messageInfo">Message info</param>
        /// <returns>Server response</returns>
        public ServerResponse SendMessage(MessageInfo messageInfo)
        {
            // EmptyResponse is the payload type, so the caller receives only the status carried by
            // the ServerResponse and no body.
            return ExecuteRequest<EmptyResponse>(new SendMessageRequest(Configuration.BaseUri, messageInfo));
        }
   }
}
