/*
 * Configures a named-pipe Thrift server whose pipe name is built once, in the constructor, from
 * the kernel object namespace and instance ID. It passes true where the HTTP configuration passes
 * false.
 */
using System;

namespace Sync.Desktop.Core.Thrift.Common {
    public class NamedPipeThriftServerConfiguration : ThriftServerConfiguration {
        public NamedPipeThriftServerConfiguration(Core.Common.Interprocess.KernelObjectNamespace kernelObjectNamespace, string instanceID, TimeSpan? timeout, bool enableTestingService) : base(timeout, enableTestingService, true) {
            PipeName = ThriftServerPipeName.GetPipeName(kernelObjectNamespace, instanceID);
        }

        public string PipeName { get; private set; }
    }
}
