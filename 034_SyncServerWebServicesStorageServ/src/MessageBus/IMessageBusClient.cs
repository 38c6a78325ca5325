/*
 * Contract for a disposable message-bus connection that reports its connection state and the total
 * time it has been connected. Events deliver incoming file-space, client-command, file-status,
 * organization and policy messages, as well as connect and disconnect notices. The subscription
 * calls take revisions, so the caller names the point from which it wants events. The outgoing
 * calls send file statuses or a raw string.
 */
using System;
using System.Threading.Tasks;

using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    /// <summary>
    /// There are four states, and the Connecting and Disconnecting states mark the transitions made
    /// by ConnectAsync and DisconnectAsync.
    /// </summary>
    public enum MessageBusClientState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    public interface IMessageBusClient : IDisposable
    {
        event EventHandler<FileSpaceEventArgs> FileSpaceEventReceived;
        event EventHandler<ClientCommandEventArgs> ClientCommandReceived;
        event EventHandler<ClientFileStatusEventArgs> ClientFileStatusEventReceived;
        event EventHandler<OrganizationEventArgs> OrganizationEventRecieved;
        event EventHandler<PolicyEventArgs> PolicyEventRecieved;
        event EventHandler Connected;
        event EventHandler<MessageBusDisconnectedEventArgs> Disconnected;

        MessageBusClientState State { get; }
        TimeSpan TotalConnectionUpTime { get; }
        bool IsUsingProxy { get; }
        bool CanRecreateWebSocket { get; }

        Task ConnectAsync();
        Task DisconnectAsync();

        /// <summary>
        /// The revision types here match those passed to IStorageServiceClient.GetEvents.
        /// </summary>
        void SubscribeToFileSpaceEvents(FileSpaceRevision[] fileSpaceRevisions);
        void SubscribeToOrganizationEvents(long revision);
        void SubscribeToPolicyEvents(long revision);
        void SendClientFileStatus(ClientFileStatusInfo[] clientFileStatusInfos);
        /// <summary>
        /// A single-item overload next to the array form above.
        /// </summary>
        void SendClientFileStatus(ClientFileStatusInfo clientFileStatusInfo);
        void SendMessage(string message);
    }
}
