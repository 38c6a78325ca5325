/*
 * Caches the machine's drive list in the process-wide default MemoryCache, so repeated GetVolumes
 * calls reuse one DriveInfo.GetDrives snapshot. On a cache miss it queries the drives, stores the
 * array with an absolute expiration of the current UTC time plus the configured duration, and
 * returns that array.
 */
namespace Sync.Common.Entities.FileSystem.Internal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Caching;

    internal sealed class CacheableVolumeListProvider : IVolumeListProvider
    {
        /// <summary>
        /// The key is built from the type's full name, so every instance reads and writes the same
        /// entry in the shared default cache. Whichever instance fills the entry first sets its
        /// lifetime.
        /// </summary>
        private static readonly string VolumeListCacheItemKey
            = typeof(CacheableVolumeListProvider).FullName + @".GetVolumes";

        private readonly TimeSpan absoluteCacheDuration;

        private readonly MemoryCache memoryCache = MemoryCache.Default;
        
        public CacheableVolumeListProvider(TimeSpan absoluteCacheDuration)
        {
            this.absoluteCacheDuration = absoluteCacheDuration;
        }

        public IEnumerable<DriveInfo> GetVolumes()
        {
            return this.GetCachedOrRetrieveVolumeList();
        }

        private static DriveInfo[] GetVolumeList()
        {
            return DriveInfo.GetDrives();
        }

        private IEnumerable<DriveInfo> GetCachedOrRetrieveVolumeList()
        {
            var cached = this.memoryCache.Get(VolumeListCacheItemKey);
            if (cached != null)
            {
                return (DriveInfo[])cached;
            }

            var volumeList = GetVolumeList();
            // MemoryCache.Add does not overwrite an existing entry. If another caller stored the
            // list first, this call still returns its own fresh array while the cache keeps the
            // earlier one.
            this.memoryCache.Add(
                VolumeListCacheItemKey,
                volumeList,
                new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.Add(this.absoluteCacheDuration) });

            return volumeList;
        }
    }
}
