/*
 * Builds copies of file metadata that differ in one field, hash or alternate name, leaving the
 * original instance untouched and carrying every other field over as is.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    public static class FileMetadataExtensions
    {
        /// <summary>
        /// Copies the creation and modification times, size, version number, alternate name and
        /// tags, and puts the given hash in place of the old one.
        /// </summary>
        public static FileMetadata WithNewHash(this FileMetadata fileMetadata, FileHash newHash)
        {
            Guard.NotNull(fileMetadata, nameof(fileMetadata));

            return new FileMetadata(
                creationTimestamp: fileMetadata.CreationDate,
                lastModificationTimestamp: fileMetadata.LastModifiedDate,
                size: fileMetadata.Size,
                hash: newHash,
                versionNumber: fileMetadata.VersionNumber,
                alternateName: fileMetadata.AlternateName,
                tags: fileMetadata.Tags
            );
        }

        /// <summary>
        /// Same field-by-field copy, with the given alternate name instead; the name itself is not
        /// checked.
        /// </summary>
        public static FileMetadata WithNewAlternateName(this FileMetadata fileMetadata, string newAlternateName)
        {
            Guard.NotNull(fileMetadata, nameof(fileMetadata));

            return new FileMetadata(
                creationTimestamp: fileMetadata.CreationDate,
                lastModificationTimestamp: fileMetadata.LastModifiedDate,
                size: fileMetadata.Size,
                hash: fileMetadata.Hash,
                versionNumber: fileMetadata.VersionNumber,
                alternateName: newAlternateName,
                tags: fileMetadata.Tags
            );
        }
    }
}
