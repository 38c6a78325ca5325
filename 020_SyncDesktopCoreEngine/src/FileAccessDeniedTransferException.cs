using System;

namespace Sync.Desktop.Core.Engine
{
    /// <summary>
    /// Thrown when a file of a transfer cannot be accessed.
    /// </summary>
    [Serializable]
    public class FileAccessDeniedTransferException : SyncEngineException
    {
        public FileAccessDeniedTransferException(string message) : base(message) { }
        public FileAccessDeniedTransferException(string message, Exception exception) : base(message, exception) { }
    }
}
