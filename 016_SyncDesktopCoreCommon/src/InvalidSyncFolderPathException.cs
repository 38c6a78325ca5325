/*
 * Exception for an unusable sync folder path; Path is set only by the three-argument constructor.
 */
using System;


namespace Sync.Desktop.Core.Common
{
    public class InvalidSyncFolderPathException : Exception
    {
        /// <summary>
        /// Path stays null when this constructor is used.
        /// </summary>
        public InvalidSyncFolderPathException(string message) : base(message)
        {
        }

        public InvalidSyncFolderPathException(string message, string path, Exception exception) : base(message, exception)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
