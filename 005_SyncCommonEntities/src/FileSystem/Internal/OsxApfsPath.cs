/*
 * Reuses the Unix path parsing and formatting for APFS volumes, but compares names case- and
 * normalisation-insensitively and caches paths in its own MemoryCache. Both factories are
 * overridden so that every child or parsed path stays an OsxApfsPath with the same comparer.
 */
using System.Collections.Generic;
using System.Runtime.Caching;

using Sync.Common.Entities.FileSystem.Internal;

namespace Sync.Common.Entities.FileSystem.Internal
{
    internal sealed class OsxApfsPath : UnixPath
    {
        /// <summary>
        /// This cache is separate from the plain Unix cache, so it never returns a path that
        /// carries the other comparer.
        /// </summary>
        private static readonly MemoryCache OsxApfsPathsCache = new MemoryCache("Sync.Common.Entities.FileSystem.Paths.OsxApfsPath");

        public OsxApfsPath(string path)
            : this(path, UnicodePathComparer.NormalizationInsensitiveCaseInsensitive)
        {
        }

        private OsxApfsPath(string path, IEqualityComparer<Path> pathComparer)
            : base(path, pathComparer)
        {
        }

        private OsxApfsPath(OsxApfsPath parent, string name)
          : base(parent, name)
        {
        }

        protected override MemoryCache PathsCache
        {
            get { return OsxApfsPathsCache; }
        }

        protected override Path CreatePath(Path parentPath, string name)
        {
            // The cast requires the parent to be an OsxApfsPath and throws InvalidCastException
            // for any other path type.
            return new OsxApfsPath((OsxApfsPath)parentPath, name);
        }

        protected override Path CreatePath(string path)
        {
            // An empty string maps to "/" because the constructor requires a leading separator.
            return new OsxApfsPath(path.Length == 0 ? this.RootPath : path, this.PathComparer);
        }
    }
}
