namespace Sync.Common.Entities.FileSystem
{
    using System;
    using System.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem.Internal;

    /// <summary>
    /// Tells the format of the volume that holds a path, from the mounted volumes' list.
    /// </summary>
    public sealed class OsxFileSystemTypeResolver
    {
        private static readonly TimeSpan DrivesLifetime = TimeSpan.FromMinutes(1);

        private readonly IVolumeListProvider volumeListProvider = new CacheableVolumeListProvider(DrivesLifetime);

        public OsxFileSystemType ResolveByPath(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            // The volume is the one mounted at the longest root that the path starts with.
            var drive = this.volumeListProvider.GetVolumes()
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
    }
}
