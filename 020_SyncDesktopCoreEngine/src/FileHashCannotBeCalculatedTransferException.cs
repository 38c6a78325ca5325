using System;

namespace Sync.Desktop.Core.Engine
{
    /// <summary>
    /// Thrown when the hash of a spooled file cannot be calculated.
    /// </summary>
    [Serializable]
    public class FileHashCannotBeCalculatedTransferException : SyncEngineException
    {
        public FileHashCannotBeCalculatedTransferException(string message) : base(message) { }
        public FileHashCannotBeCalculatedTransferException(string message, Exception exception) : base(message, exception) { }
    }
}
