using System;

namespace Sync.Desktop.Core.Engine
{
    /// <summary>
    /// Thrown when the folder a file is downloaded to no longer exists locally.
    /// </summary>
    [Serializable]
    public class TargetFolderDoesNotExistTransferException : SyncEngineException
    {
        public TargetFolderDoesNotExistTransferException(string message) : base(message) { }
        public TargetFolderDoesNotExistTransferException(string message, Exception exception) : base(message, exception) { }
    }
}
