using System;

namespace Sync.Desktop.Core.Engine
{
    /// <summary>
    /// Thrown when the source file of a transfer is not found.
    /// </summary>
    [Serializable]
    public class FileNotFoundTransferException : SyncEngineException
    {
        public FileNotFoundTransferException(string message) : base(message) { }
        public FileNotFoundTransferException(string message, Exception exception) : base(message, exception) { }
    }
}
