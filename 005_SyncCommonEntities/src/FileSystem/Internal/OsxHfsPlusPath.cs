/*
 * Reuses the Unix path parsing and formatting for HFS+ volumes, with HfsPlusPathComparer.Instance
 * as the comparer and a dedicated MemoryCache. Both factories are overridden so that derived paths
 * stay OsxHfsPlusPath and keep that comparer.
 */
using System.Collections.Generic;
using System.Runtime.Caching;

using Sync.Common.Entities.FileSystem.Internal;

namespace Sync.Common.Entities.FileSystem.Internal
{
    internal sealed class OsxHfsPlusPath : UnixPath
    {
        /// <summary>
        /// This cache is kept apart from the Unix and APFS caches, so a cached path always carries
        /// this comparer.
        /// </summary>
        private static readonly MemoryCache OsxHfsPlusPathsCache = new MemoryCache("Sync.Common.Entities.FileSystem.Paths.OsxHfsPlusPath");

        public OsxHfsPlusPath(string path)
            : this(path, HfsPlusPathComparer.Instance)
        {
        }

        private OsxHfsPlusPath(string path, IEqualityComparer<Path> pathComparer)
            : base(path, pathComparer)
        {
        }

        private OsxHfsPlusPath(OsxHfsPlusPath parent, string name)
          : base(parent, name)
        {
        }

        protected override MemoryCache PathsCache
        {
            get { return OsxHfsPlusPathsCache; }
        }

        protected override Path CreatePath(Path parentPath, string name)
        {
            // The cast requires the parent to be an OsxHfsPlusPath and throws InvalidCastException
            // for any other path type.
            return new OsxHfsPlusPath((OsxHfsPlusPath)parentPath, name);
        }

        protected override Path CreatePath(string path)
        {
            // An empty string becomes "/", since the base constructor rejects empty input and
            // strings without a leading '/'.
            return new OsxHfsPlusPath(path.Length == 0 ? this.RootPath : path, this.PathComparer);
        }
    }
}
