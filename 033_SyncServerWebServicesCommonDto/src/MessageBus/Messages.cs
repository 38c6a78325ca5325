using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.MessageBus
{
    /// <summary>
    /// Represents base message.
    /// </summary>
    public abstract class Message<TBody, TMessageType> : IMessageBase
    {
        /// <summary>
        /// Gets or sets message body.
        /// </summary>
        [JsonProperty(PropertyName = "body")]
        public TBody Body { get; set; }

        /// <summary>
        /// Gets or sets message id.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets type of the message body
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public TMessageType Type { get; set; }
    }

    /// <summary>
    /// Represents client message type.
    /// </summary>
    public enum ClientMessageType
    {
        /// <summary>
        /// Filespace event request.
        /// </summary>
        [EnumMember(Value = "file_space_events_request")]
        FilespaceEventRequest,

        /// <summary>
        /// Client file status event.
        /// </summary>
        [EnumMember(Value = "client_file_status")]
        ClientFileStatus,

        [EnumMember(Value = "subscribe_to_organization_events")]
        SubscribeToOrganizationEvents,

        [EnumMember(Value = "subscribe_to_policy_events")]
        SubscribeToPolicyEvents
    }

    /// <summary>
    /// Represents server message type.
    /// </summary>
    public enum ServerMessageType
    {
        /// <summary>
        /// Filespace event.
        /// </summary>
        [EnumMember(Value = "file_space_event")]
        FileSpaceEvent,

        /// <summary>
        /// Client file status event.
        /// </summary>
        [EnumMember(Value = "client_file_status")]
        ClientFileStatus,

        /// <summary>
        /// Client command.
        /// </summary>
        [EnumMember(Value = "client_command")]
        ClientCommand,

        /// <summary>
        /// Organization event (user or group change).
        /// </summary>
        [EnumMember(Value = "organization_event")]
        OrganizationEvent,

        [EnumMember(Value = "policy_event")]
        PolicyEvent
    }

    /// <summary>
    /// Base message interface.
    /// </summary>
    public interface IMessageBase
    {
        /// <summary>
        /// Message id.
        /// </summary>
        string ID { get; }
    }

    /// <summary>
    /// Client message interface.
    /// </summary>
    public interface IClientMessage : IMessageBase
    {
        /// <summary>
        /// Client message type.
        /// </summary>
        ClientMessageType Type { get; }
    }

    /// <summary>
    /// Server message interface.
    /// </summary>
    public interface IServerMessage : IMessageBase
    {
        /// <summary>
        /// Server message type.
        /// </summary>
        ServerMessageType Type { get; }
    }
}
