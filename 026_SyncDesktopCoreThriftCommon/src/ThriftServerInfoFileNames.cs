/*
 * File names for the HTTP and RPC servers' info files.
 */
namespace Sync.Desktop.Core.Thrift.Common
{
    public static class ThriftServerInfoFileNames
    {
        public static string HttpServerInfoFileName = "HttpServerInfo";

        public static string RpcServerInfoFileName = "RpcServerInfo";
    }
}
