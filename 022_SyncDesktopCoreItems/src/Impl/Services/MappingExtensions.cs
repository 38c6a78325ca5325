/*
 * Turns server-side item paths into local paths under a mapping's local root folder. One method
 * works from a bare effective server path; the other prefers an item's parent folder and its
 * current local path, and uses the mapping root only when the item has no parent.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Desktop.Core.Items.Impl.Entities;

    internal static class MappingExtensions
    {
        #region Public Methods and Operators

        /// <summary>
        /// The server path must lie at or below the mapping's effective server path, which the
        /// guard asserts. For example, if the mapping's effective path is /A/B with local path
        /// C:\Sync\B, the path /A/B/x/y gives the segments x and y and the result C:\Sync\B\x\y.
        /// </summary>
        public static LocalPath GetLocalPathByEffectiveServerPath(this Mapping mapping, ServerPath effectiveServerPath)
        {
            Guard.NotNull(mapping, "mapping");
            Guard.NotNull(effectiveServerPath, "effectiveServerPath");
            Guard.Assert(mapping.EffectiveServerPath != null, "mapping.EffectiveServerPath != null");
            Guard.Assert(
                effectiveServerPath.IsDescendantOrEqual(mapping.EffectiveServerPath),
                "effectiveServerPath.IsDescendantOrEqual(mapping.EffectiveServerPath)");

            var effectiveServerPathRelativeSegements = effectiveServerPath.GetRelativePathSegments(mapping.EffectiveServerPath);
            return mapping.LocalPath.Append(effectiveServerPathRelativeSegements);
        }

        public static LocalPath GetLocalPathByContainedItem(this Mapping mapping, IInternalItem item)
        {
            Guard.NotNull(mapping, "mapping");
            Guard.NotNull(item, "item");

            // A mapping without an effective server path can resolve only its own folder. An item
            // whose ServerPath matches the mapping's ServerPath gets the mapping's local path; any
            // other item gets null.
            if (mapping.EffectiveServerPath == null)
            {
                if (item.ServerPath == mapping.ServerPath)
                {
                    return mapping.LocalPath;
                }

                return null;
            }

            Guard.Assert(
                item.EffectiveServerPath.IsDescendantOrEqual(mapping.EffectiveServerPath),
                "effectiveServerPath.IsDescendantOrEqual(mapping.EffectiveServerPath)");

            // If this is the mapped folder then return mapping's local path
            if (item.EffectiveServerPath.Equals(mapping.EffectiveServerPath))
            {
                return mapping.LocalPath;
            }

            // With a parent folder, the result is built from the parent's local path rather than
            // from the mapping root, so it follows wherever the parent currently sits on disk.
            // This requires the parent's LocalPath to be set.
            if (item.ParentFolder != null)
            {
                // If item is already in the right place, then no need to append relative segements - just return item's local path
                if (item.LocalPath != null
                    && item.LocalPath.Parent.Equals(item.ParentFolder.LocalPath)
                    && item.LocalPath.Name.Equals(item.EffectiveServerPath.Name))
                {
                    // The item's current local path already sits directly under its parent and
                    // carries its server name, so it is returned unchanged.
                    return item.LocalPath;
                }

                // Only the item's own name is appended, e.g. parent C:\Sync\B\x and name y give
                // C:\Sync\B\x\y.
                return item.ParentFolder.LocalPath.Append(item.EffectiveServerPath.Name);
            }

            // The item has no parent, so its full relative path is rebuilt from the mapping root,
            // in the same way as in GetLocalPathByEffectiveServerPath.
            var relativePath = item.EffectiveServerPath.GetRelativePathSegments(mapping.EffectiveServerPath);
            return mapping.LocalPath.Append(relativePath);
        }

        #endregion
    }
}
