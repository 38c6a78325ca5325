using System;
using Sync.Common.Utils.Extensions;
using NLog;

namespace Sync.Desktop.Core.Application.Impl
{
    /// <summary>
    /// The NetworkConnectionStateExchange is the mediator between NetworkConnectivityProvider in Core and specific implementation of connection state determination (e.g. SignalR).
    /// </summary>
    public class NetworkConnectionStateExchange : INetworkConnectionStateExchange, INetworkConnectionStateNotifier
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public event EventHandler NetworkConnectionEstablished;

        public event EventHandler NetworkConnectionLost;

        /// <summary>
        /// Sets connection state from specific implementation (e.g. SignalR).
        /// </summary>
        /// <param name="isConnected">True if network connection is established. False otherwise.</param>
        public void SetConnectionState(bool isConnected)
        {
            Logger.Debug("Network connection state changed. IsConnected: {0}", isConnected);
            if (isConnected)
            {
                this.RaiseEvent(NetworkConnectionEstablished);
            }
            else
            {
                this.RaiseEvent(NetworkConnectionLost);
            }
        }
    }
}
