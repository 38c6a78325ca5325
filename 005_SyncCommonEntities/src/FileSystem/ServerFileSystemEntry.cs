/*
 * Mutable data holder for one server-side file system entry. It carries the entry's path, content
 * hash, size, version, modification and upload dates, deletion flag, comment count, lock details
 * and permissions, and has no behaviour of its own.
 */
namespace Sync.Common.Entities.FileSystem
{
    using System;
    using System.IO;

    using Sync.Common.Entities.Identities;
    using Sync.Common.Entities.Permissions;
    using Sync.Common.Utils.Extensions;

    public class ServerFileSystemEntry
    {
        public string Hash { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }
        
        public string TargetPath { get; set; }
        
        public ServerFileSystemEntryType Type { get; set; }

        public int VersionNumber { get; set; }
        
        public int CommentCount { get; set; }

        /// <summary>
        /// The three lock properties are set independently, so nothing here keeps the locker
        /// identity, display name and lock date consistent with each other.
        /// </summary>
        public GuidIdentity LockerIdentity { get; set; }

        public string LockerDisplayName { get; set; }

        public DateTime? LockDate { get; set; }

        public DateTime? UploadDate { get; set; }

        public Permission[] Permissions { get; set; }
    }
}
