namespace Sync.Common.Entities.FileSystem
{
    using System;
    using System.IO;
    using System.Linq;

    using Sync.Common.Contracts;

    /// <summary>
    /// Tells the format of the volume that holds a path, from the mounted volumes' list.
    /// </summary>
    public sealed class OsxFileSystemTypeResolver
    {
        private static readonly TimeSpan DrivesLifetime = TimeSpan.FromMinutes(1);

        private readonly object syncRoot = new object();
        private DriveInfo[] drives;
        private DateTime drivesReadAt;

        public OsxFileSystemType ResolveByPath(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            // The volume is the one mounted at the longest root that the path starts with.
            var drive = GetDrives()
                .Where(d => path.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();

            switch (drive == null ? null : drive.DriveFormat.ToLowerInvariant())
            {
                case "hfs":
                    return OsxFileSystemType.HfsPlus;
                case "apfs":
                    return OsxFileSystemType.Apfs;
                default:
                    return OsxFileSystemType.Undetermined;
            }
        }

        private DriveInfo[] GetDrives()
        {
            lock (this.syncRoot)
            {
                if (this.drives == null || DateTime.UtcNow - this.drivesReadAt > DrivesLifetime)
                {
                    this.drives = DriveInfo.GetDrives();
                    this.drivesReadAt = DateTime.UtcNow;
                }

                return this.drives;
            }
        }
    }
}
