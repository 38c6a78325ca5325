namespace Sync.Server.WebServices.Common.Dto.MessageBus
{
    /// <summary>
    /// Represents client message.
    /// </summary>
    public class ClientMessage<TBody> : Message<TBody, ClientMessageType>, IClientMessage
    {}
}
