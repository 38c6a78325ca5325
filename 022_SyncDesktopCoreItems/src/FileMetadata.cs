/*
 * Describes one file version as immutable values: the base creation date, alternate name and tags,
 * plus last-modified date, size, hash and version number. Equality comes in two strengths: the
 * full comparison checks every field, and the content-related and data-version modes check only
 * the last-modified date and size. The shared Default instance has minimum UTC timestamps, zero
 * size, no hash and version 0.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;

namespace Sync.Desktop.Core.Items
{
    public sealed class FileMetadata : FileSystemEntryMetadata, IEquatable<FileMetadata>
    {
        public static readonly FileMetadata Default = new FileMetadata(DateTimes.MinValueUtc, DateTimes.MinValueUtc, 0, null, 0);

        public FileMetadata(DateTime creationTimestamp, DateTime lastModificationTimestamp, long size, FileHash hash,
            int versionNumber, string alternateName = null, string[] tags = null)
            : base(creationTimestamp, alternateName, tags)
        {
            LastModifiedDate = lastModificationTimestamp;
            Size = size;
            Hash = hash;
            VersionNumber = versionNumber;
        }

        public override FileSystemEntryType Type => FileSystemEntryType.File;

        public DateTime LastModifiedDate { get; private set; }

        public long Size { get; private set; }

        public FileHash Hash { get; private set; }

        public int VersionNumber { get; private set; }

        public bool Equals(FileMetadata other)
        {
            return Equals(other, FileMetadataCompareMode.AllFields);
        }

        public bool Equals(FileMetadata other, FileMetadataCompareMode compareMode)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            switch (compareMode)
            {
                case FileMetadataCompareMode.ContentModificationRelatedOnly:
                case FileMetadataCompareMode.DataVersion:
                    // Both reduced modes ignore the hash, creation date, alternate name, tags and
                    // version number, so two files with the same time and size match here even
                    // when their hashes differ.
                    return LastModifiedDate == other.LastModifiedDate && Size == other.Size;
                default:
                    // Every other mode uses the full comparison; base.Equals also requires the
                    // same runtime type.
                    return base.Equals(other)
                        && LastModifiedDate == other.LastModifiedDate
                        && Size == other.Size
                        && Equals(Hash, other.Hash)
                        && VersionNumber == other.VersionNumber;
            }
        }

        public override bool Equals(FileSystemEntryMetadata other)
        {
            // A FolderMetadata argument becomes null through the as cast and so compares unequal.
            return Equals(other as FileMetadata);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // LastModifiedDate and VersionNumber are left out of the hash. Objects equal in
                // full mode still hash alike, but objects equal only in a reduced mode can hash
                // differently, for example when they have the same size and time but different
                // hashes.
                return (base.GetHashCode() * 397) ^ Size.GetHashCode() ^ (Hash?.GetHashCode() ?? 0);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, LastModifiedDate: {1:O}, Size: {2}, Hash: {3}, VersionNumber: {4}", base.ToString(), LastModifiedDate, Size, Hash, VersionNumber);
        }
    }
}
