/*
 * Finds a free TCP port by binding a loopback socket to port 0, letting the operating system
 * choose a port, reading that port back and closing the socket.
 */
namespace Sync.Desktop.Core.Thrift.Server.Impl
{
    using System.Net;
    using System.Net.Sockets;

    internal static class ServerUtils
    {
        public static int GetFreePort()
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 0));
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }
    }
}
