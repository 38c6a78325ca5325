namespace Sync.Desktop.Core.Thrift.Common
{
    /// <summary>
    /// The services that the Thrift server multiplexes; the name of each is the service name on the wire.
    /// </summary>
    public enum ThriftServiceType
    {
        Management,
        Sync,
        Testing
    }
}
