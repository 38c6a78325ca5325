using System;
using Sync.Common.Contracts;


namespace Sync.Desktop.Core.Common
{
    public class InvalidMappingFileSystemPermissionsException : Exception
    {
        public InvalidMappingFileSystemPermissionsException(string message, string folderPath) : base(message)
        {
            // folderPath is checked by Guard before assignment, so FolderPath is meant to always
            // carry the offending folder.
            Guard.NotNull(folderPath, "folderPath");
            FolderPath = folderPath;
        }

        public InvalidMappingFileSystemPermissionsException(string message, string folderPath, Exception exception) : base(message, exception)
        {
            Guard.NotNull(folderPath, "folderPath");
            FolderPath = folderPath;
        }

        public string FolderPath { get; private set; }
    }
}
