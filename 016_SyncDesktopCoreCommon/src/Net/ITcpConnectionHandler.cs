/*
 * Handles one TCP connection, passed in as a raw Socket.
 */
using System.Net.Sockets;

namespace Sync.Desktop.Core.Common.Net
{
    public interface ITcpConnectionHandler
    {
        void HandleConnection(Socket socket);
    }
}
