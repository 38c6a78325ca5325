/*
 * Message sent from server to client: a generic body tagged with a ServerMessageType.
 */
namespace Sync.Server.WebServices.Common.Dto.MessageBus
{
    public class ServerMessage<TBody> : Message<TBody, ServerMessageType>, IServerMessage
    {}
}
