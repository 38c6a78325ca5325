/*
 * Holds the settings for serving Thrift over HTTP: the port and the path of the server info file.
 * The timeout and testing-service flag go to the base configuration, with false as its last
 * argument.
 */
using System;
using System.Diagnostics.Contracts;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Thrift.Common {
    public class HttpThriftServerConfiguration : ThriftServerConfiguration {
        public HttpThriftServerConfiguration(int port, TimeSpan? timeout, string serverInfoFilePath, bool enableTestingService) : base(timeout, enableTestingService, false) {
            Guard.NotNullOrEmpty(serverInfoFilePath, "serverInfoFilePath");

            Port = port;
            ServerInfoFilePath = serverInfoFilePath;
        }

        public int Port { get; private set; }
        public string ServerInfoFilePath { get; private set; }
    }
}
