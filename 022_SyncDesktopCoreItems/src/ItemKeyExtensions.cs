/*
 * Shorthand for building item keys from paths: a local path becomes a local key, and a server path
 * together with its filespace path becomes a server key, each in folder or file flavour through
 * one shared builder.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    public static class ItemKeyExtensions
    {
        public static LocalItemKey GetLocalKey(this LocalPath localPath, FileSystemEntryType fileSystemEntryType)
        {
            return new LocalItemKey(localPath, fileSystemEntryType);
        }

        public static LocalItemKey GetFolderLocalKey(this LocalPath localPath)
        {
            return localPath.GetLocalKey(FileSystemEntryType.Folder);
        }

        public static LocalItemKey GetFileLocalKey(this LocalPath localPath)
        {
            return localPath.GetLocalKey(FileSystemEntryType.File);
        }

        /// <summary>
        /// Server keys carry the filespace path beside the item path, so both must be given; the
        /// folder and file variants below only fix the entry type.
        /// </summary>
        public static ServerItemKey GetServerKey(this ServerPath serverPath, ServerPath filespacePath,
            FileSystemEntryType fileSystemEntryType)
        {
            return new ServerItemKey(serverPath, filespacePath, fileSystemEntryType);
        }

        public static ServerItemKey GetFolderServerKey(this ServerPath serverPath, ServerPath filespacePath)
        {
            return serverPath.GetServerKey(filespacePath, FileSystemEntryType.Folder);
        }

        public static ServerItemKey GetFileServerKey(this ServerPath serverPath, ServerPath filespacePath)
        {
            return serverPath.GetServerKey(filespacePath, FileSystemEntryType.File);
        }
    }
}
