/*
 * Builds folder and file metadata objects from filesystem info, copying creation date, alternate
 * name and, for files, modification date and size. The file hash is supplied by the caller rather
 * than computed here, the version number defaults to 0, and tags are passed on unchanged, null
 * included.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items;

namespace Sync.Desktop.Core.Engine
{
    internal static class MetadataBuilder
    {
        public static FolderMetadata BuildFolderMetadata(Common.IO.FolderInfo folderInfo, string[] tags = null)
        {
            Guard.NotNull(folderInfo, "folderInfo");

            return new FolderMetadata(
                folderInfo.CreationDate,
                folderInfo.AlternateName,
                tags);
        }

        public static FileMetadata BuildFileMetadata(
            Common.IO.FileInfo fileInfo,
            FileHash fileHash,
            int versionNumber = 0,
            string[] tags = null)
        {
            Guard.NotNull(fileInfo, "fileInfo");

            return new FileMetadata(
                fileInfo.CreationDate,
                fileInfo.LastModifiedDate,
                fileInfo.Size,
                fileHash,
                versionNumber,
                fileInfo.AlternateName,
                tags);
        }
    }
}
