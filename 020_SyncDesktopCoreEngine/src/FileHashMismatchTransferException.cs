using System;

namespace Sync.Desktop.Core.Engine
{
    /// <summary>
    /// Thrown when the hash of a spooled file differs from the hash of the version being transferred.
    /// </summary>
    [Serializable]
    public class FileHashMismatchTransferException : SyncEngineException
    {
        public FileHashMismatchTransferException(string message) : base(message) { }
        public FileHashMismatchTransferException(string message, Exception exception) : base(message, exception) { }
    }
}
