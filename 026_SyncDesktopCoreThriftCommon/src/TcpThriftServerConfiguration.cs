/*
 * Adds a port and a server info file path to the shared server settings and always passes true for
 * keep-alive. The path goes through Guard.NotNullOrEmpty, while the port is stored unchecked.
 */
namespace Sync.Desktop.Core.Thrift.Common
{
    using System;

    using global::Sync.Common.Contracts;

    public class TcpThriftServerConfiguration : ThriftServerConfiguration
    {
        public TcpThriftServerConfiguration(int port, TimeSpan? timeout, string serverInfoFilePath, bool enableTestingService)
            : base(timeout, enableTestingService, true)
        {
            Guard.NotNullOrEmpty(serverInfoFilePath, "serverInfoFilePath");

            this.Port = port;
            this.ServerInfoFilePath = serverInfoFilePath;
        }

        public int Port { get; private set; }

        public string ServerInfoFilePath { get; private set; }
    }
}
