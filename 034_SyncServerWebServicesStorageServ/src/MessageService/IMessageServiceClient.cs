/*
 * Contract for sending a MessageInfo and getting back an untyped server response.
 */
using Sync.Server.WebServices.StorageService.Client.Common;

namespace Sync.Server.WebServices.StorageService.Client.MessageService
{
    public interface IMessageServiceClient
    {
        ServerResponse SendMessage(MessageInfo messageInfo);
    }
}
