using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Extension methods for <see cref="IFileSystemEntryFilter"/>.
    /// </summary>
    public static class FileSystemEntryFilterExtensions
    {
        /// <summary>
        /// Determines whether the file system entry on the specified path and type should be
        /// ignored during sync based on the filters.
        /// </summary>
        /// <param name="fileSystemEntryFilter">File system entry filter.</param>
        /// <param name="localPath">File system entry path.</param>
        /// <param name="fileSystemEntryType">File system entry type.</param>
        /// <returns>True if given entry should be ingored, false otherwise.</returns>
        public static bool ShouldIgnore(this IFileSystemEntryFilter fileSystemEntryFilter, LocalPath localPath, FileSystemEntryType fileSystemEntryType)
        {
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(localPath, "localPath");
            switch (fileSystemEntryType)
            {
                case FileSystemEntryType.File:
                    return fileSystemEntryFilter.ShouldIgnoreFile(localPath);
                case FileSystemEntryType.Folder:
                    return fileSystemEntryFilter.ShouldIgnoreFolder(localPath);
                default:
                    throw new ArgumentOutOfRangeException("fileSystemEntryType", fileSystemEntryType, null);
            }
        }

        /// <summary>
        /// Determines whether the given file should be ignored during sync.
        /// </summary>
        /// <param name="fileSystemEntryFilter">File system entry filter.</param>
        /// <param name="fileInfo">File system entry information.</param>
        /// <returns>True if the given file should be ignored during sync, false otherwise.</returns>
        public static bool ShouldIgnoreFile(this IFileSystemEntryFilter fileSystemEntryFilter, FileInfo fileInfo)
        {
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(fileInfo, "fileInfo");
            LocalPath localPath = LocalPath.Create(fileInfo.Path);
            return fileSystemEntryFilter.ShouldIgnoreFile(localPath);
        }

        /// <summary>
        /// Determines whether the folder should be ignored during sync.
        /// </summary>
        /// <param name="fileSystemEntryFilter">File system entry filter.</param>
        /// <param name="folderInfo">File system entry information.</param>
        /// <returns>True if the folder should be ignored during sync, false otherwise.</returns>
        public static bool ShouldIgnoreFolder(this IFileSystemEntryFilter fileSystemEntryFilter, FolderInfo folderInfo)
        {
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(folderInfo, "folderInfo");
            LocalPath localPath = LocalPath.Create(folderInfo.Path);
            return fileSystemEntryFilter.ShouldIgnoreFolder(localPath);
        }

        /// <summary>
        /// Determines whether the given entry should be ignored during sync.
        /// </summary>
        /// <param name="fileSystemEntryFilter">File system entry filter.</param>
        /// <param name="fileSystemEntryInfo">File system entry information.</param>
        /// <returns>True if given entry should be ingored during sync, false otherwise.</returns>
        public static bool ShouldIgnoreEntry(this IFileSystemEntryFilter fileSystemEntryFilter, FileSystemEntryInfo fileSystemEntryInfo)
        {
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(fileSystemEntryInfo, "fileSystemEntryInfo");

            LocalPath localPath = LocalPath.Create(fileSystemEntryInfo.Path);

            return Switch<bool>.OnType(fileSystemEntryInfo)
                .Case<FileInfo>((fileInfo) =>
                {
                    return fileSystemEntryFilter.ShouldIgnoreFile(localPath);
                })
                .Case<FolderInfo>((folderInfo) =>
                {
                    return fileSystemEntryFilter.ShouldIgnoreFolder(localPath);
                })
                .Result;
        }
    }
}
