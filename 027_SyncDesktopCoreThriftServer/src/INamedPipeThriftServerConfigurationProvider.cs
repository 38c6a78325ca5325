namespace Sync.Desktop.Core.Thrift.Server {
    using Common;

    /// <summary>
    /// Provides configuration for the server that runs in ElreTo core.
    /// </summary>
    public interface INamedPipeThriftServerConfigurationProvider {
        NamedPipeThriftServerConfiguration GetConfiguration();
    }
}
