/*
 * Adds a connection-state setter to the notifier's established and lost events.
 */
namespace Sync.Desktop.Core.Application
{
    public interface INetworkConnectionStateExchange : INetworkConnectionStateNotifier
    {
        void SetConnectionState(bool isConnected);
    }
}
