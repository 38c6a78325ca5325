using System;

namespace Sync.Desktop.Core.Engine
{
    /// <summary>
    /// Thrown when the local file has changed while its new version was being downloaded.
    /// </summary>
    [Serializable]
    public class FileHasBeenChangedDuringDownloadException : SyncEngineException
    {
        public FileHasBeenChangedDuringDownloadException(string message) : base(message) { }
        public FileHasBeenChangedDuringDownloadException(string message, Exception exception) : base(message, exception) { }
    }
}
