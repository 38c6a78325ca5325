/*
 * Holds server settings that only a derived class's constructor can set. The get-only properties
 * cannot change afterwards, and Timeout is nullable.
 */
namespace Sync.Desktop.Core.Thrift.Common
{
    using System;

    public abstract class ThriftServerConfiguration
    {
        protected ThriftServerConfiguration(TimeSpan? timeout, bool enableTestingService, bool keepConnectionAlive)
        {
            this.Timeout = timeout;
            this.EnableTestingService = enableTestingService;
            this.KeepConnectionAlive = keepConnectionAlive;
        }

        public TimeSpan? Timeout { get; }

        public bool EnableTestingService { get; }

        public bool KeepConnectionAlive { get; }
    }
}
