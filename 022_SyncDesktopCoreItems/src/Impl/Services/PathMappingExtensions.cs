namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;

    using Sync.Desktop.Core.Items.Impl.Entities;

    internal static class PathMappingExtensions
    {
        /// <summary>
        /// Finds a path mapping from an effective server path.
        /// </summary>
        /// <param name="map">The item map.</param>
        /// <param name="serverPath">The path to search for.</param>
        /// <param name="fileSpacePath">The file space heuristic for the effective path search.</param>
        /// <param name="effectiveServerPath">The effective server path search.</param>
        /// <returns>The path mapping, or <c>null</c> if not found.</returns>
        public static PathMapping GetPathMappingByEffectivePath(this ItemMap map, ServerPath serverPath, ServerPath fileSpacePath, ServerPath effectiveServerPath)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(serverPath, "serverPath");
            Guard.NotNull(fileSpacePath, "fileSpacePath");
            Guard.NotNull(effectiveServerPath, "effectiveServerPath");

            if (map.FindFileSpace(fileSpacePath) == null)
            {
                throw new ItemException("Cannot find file space.", fileSpacePath);
            }

            var mapping = map.FindContainingMapping(serverPath, fileSpacePath, effectiveServerPath);
            if (mapping != null)
            {
                return new PathMapping(serverPath, mapping.GetLocalPathByEffectiveServerPath(effectiveServerPath));
            }

            return new PathMapping(serverPath, (LocalPath)null);
        }
    }
}
