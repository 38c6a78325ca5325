using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Storage
{
    /// <summary>
    /// An interface for getting a file versions info.
    /// </summary>
    public interface IFileVersionsProvider
    {
        /// <summary>
        /// Gets by local path.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <param name="maxVersionsCount">The max previous versions count to return.</param>
        /// <returns>File versions info object.</returns>
        FileVersions GetByLocalPath(LocalPath localPath, int maxVersionsCount);
    }
}
