/*
 * Builds a new name for a file or folder whose short 8.3 alternate name conflicts, by adding a
 * fixed marker to the name.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Engine.Impl
{
    internal static class AlternateNameConflictHelper
    {
        private static readonly string ConflictingCopyPostfix = "(8.3 name conflict)";

        public static string GenerateConflictingCopyName(
            FileSystemEntryType fileSystemEntryType,
            string fileSystemEntryName)
        {
            switch (fileSystemEntryType)
            {
                case FileSystemEntryType.File:
                    // The marker goes before the extension: "report.txt" becomes "report (8.3 name
                    // conflict).txt", "a.tar.gz" becomes "a.tar (8.3 name conflict).gz", and a
                    // name without an extension just gets the marker at the end.
                    return System.IO.Path.GetFileNameWithoutExtension(fileSystemEntryName) + " " + 
                        ConflictingCopyPostfix +
                        System.IO.Path.GetExtension(fileSystemEntryName);
                case FileSystemEntryType.Folder:
                    return fileSystemEntryName + " " + ConflictingCopyPostfix;
                // Any entry type other than File or Folder is rejected.
                default:
                    throw new ArgumentOutOfRangeException("fileSystemEntryType", fileSystemEntryType, null);
            }
        }
    }
}
