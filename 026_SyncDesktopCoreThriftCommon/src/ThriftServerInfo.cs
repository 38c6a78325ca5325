namespace Sync.Desktop.Core.Thrift.Common
{
    public sealed class ThriftServerInfo
    {
        public int ProcessId { get; set; }

        /// <summary>
        /// Port where thrift server is listening
        /// </summary>
        public int Port { get; set; }

        public int ShellExtensionsProtocolVersion { get; set; }

        public int OfficePluginProtocolVersion { get; set; }
    }
}
