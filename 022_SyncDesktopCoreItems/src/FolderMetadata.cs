/*
 * Adds nothing to the base fields and only reports the folder entry type; Default is a folder with
 * the minimum UTC creation date and no alternate name or tags.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;

namespace Sync.Desktop.Core.Items
{
    public sealed class FolderMetadata : FileSystemEntryMetadata
    {
        public static readonly FolderMetadata Default = new FolderMetadata(DateTimes.MinValueUtc);

        public FolderMetadata(DateTime creationTimestamp, string alternateName = null, string[] tags = null)
            : base(creationTimestamp, alternateName, tags)
        {
        }

        public override FileSystemEntryType Type => FileSystemEntryType.Folder;
    }
}
