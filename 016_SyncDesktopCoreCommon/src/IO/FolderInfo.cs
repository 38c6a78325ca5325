/*
 * Folder snapshot that adds the folder's file attributes to the shared entry data. FileSystem
 * builds one for each folder it enumerates or looks up, using UTC times and normalized paths.
 */
namespace Sync.Desktop.Core.Common.IO
{
    using System;

    public class FolderInfo : FileSystemEntryInfo
    {
        public FolderInfo(
            string path, 
            DateTime creationDate, 
            DateTime lastModifiedDate, 
            System.IO.FileAttributes attributes, 
            string alternateName)
            : base(path, creationDate, lastModifiedDate, alternateName)
        {
            this.Attributes = attributes;
        }

        public System.IO.FileAttributes Attributes
        {
            get;
        }
    }
}
