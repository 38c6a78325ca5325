/*
 * Sends a MessageInfo as a JSON POST to the "message" endpoint with a token. The JSON is built
 * only when the base asks for the body, by copying the message's fields into a MessageDto and
 * serializing that DTO to the request stream.
 */
using System.IO;
using Newtonsoft.Json;
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.MessageService.Impl.Dto;

namespace Sync.Server.WebServices.StorageService.Client.MessageService.Impl
{
    public class SendMessageRequest : RequestWithToken<EmptyResponse>
    {
        public SendMessageRequest(System.Uri baseUri, MessageInfo messageInfo)
            : base(baseUri)
        {
            // The base constructor has already received baseUri by this point, so this check runs
            // only after the base has used it.
            Guard.NotNull(baseUri, "baseUri");
            Guard.NotNull(messageInfo, "messageInfo");
            Message = messageInfo;
        }

        protected MessageInfo Message { get; set; }

        protected override string ContentType
        {
            get { return "application/json; charset=utf-8"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        protected override System.Uri GetUri()
        {
            return GetUriFromRelative("message");
        }

        protected override void WriteRequestBody(Stream stream)
        {
            // Fields are copied by name, and RecipientEmail maps to RecipientEmailAddress. The
            // macros dictionary is the same instance the caller passed in, not a copy.
            var messageDto = new MessageDto
                                 {
                                     MacrosDictionary = Message.MacrosDictionary,
                                     RecipientDisplayName = Message.RecipientDisplayName,
                                     RecipientEmailAddress = Message.RecipientEmail,
                                     TemplateName = Message.TemplateName
                                 };
            JsonSerializationHelper.SerializeToStream(stream, messageDto);
        }
    }
}
