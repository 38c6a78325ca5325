/*
 * Immutable snapshot of one file-system entry. It holds a required path, creation and
 * last-modified times and an optional alternate name, all fixed when it is built. Subclasses add
 * data for their own kind of entry, and ToString returns the path so entries read plainly in log
 * messages.
 */
namespace Sync.Desktop.Core.Common.IO
{
    using System;

    using Sync.Common.Contracts;

    public abstract class FileSystemEntryInfo
    {
        protected FileSystemEntryInfo(string path, DateTime creationDate, DateTime lastModifiedDate, string alternateName)
        {
            Guard.NotNullOrEmpty(path, "path");

            this.Path = path;
            this.CreationDate = creationDate;
            this.LastModifiedDate = lastModifiedDate;
            // May be null; every converter in FileSystem passes null here.
            this.AlternateName = alternateName;
        }

        public DateTime CreationDate
        {
            get;
        }

        public DateTime LastModifiedDate
        {
            get;
        }

        public string Path
        {
            get;
        }

        public string AlternateName
        {
            get;
        }

        public override string ToString()
        {
            return this.Path;
        }
    }
}
