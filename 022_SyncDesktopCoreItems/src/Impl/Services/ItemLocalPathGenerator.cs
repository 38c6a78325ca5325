/*
 * Picks unused local paths for new items by looking only at items already in the item map, not at
 * the disk. GetNextAvailablePath asks the name generator for successive names, puts each into the
 * last segment of the initial path, and returns the first candidate that no map item occupies.
 */
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    /// <summary>
    /// Generator of new item's local path considering existence of other items in the item map.
    /// </summary>
    internal sealed class ItemLocalPathGenerator
    {
        private readonly ItemMap map;
        private readonly IFileNameGenerator fileNameGenerator;

        public ItemLocalPathGenerator(ItemMap map, IFileNameGenerator fileNameGenerator)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(fileNameGenerator, "fileNameGenerator");

            this.map = map;
            this.fileNameGenerator = fileNameGenerator;
        }

        public bool IsPathAvailable(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            // A path counts as free only when the map returns no item for it, of any kind.
            return !this.map.FindItems(localPath).Any();
        }

        public LocalPath GetNextAvailablePath(LocalPath initialPath, FileSystemEntryType entryType)
        {
            Guard.NotNull(initialPath, "initialPath");
            // Root paths are rejected before any name is generated.
            Guard.Requires(!initialPath.IsRoot, "initialPath", "initialPath must not be root path.");

            string itemName = initialPath.Name;

            // The loop ends only when a candidate is free, so termination depends on the generator
            // eventually producing an unused name.
            while (true)
            {
                // Each call starts from the name the previous call produced. The initial name
                // itself is never checked; the first candidate is already the generator's output.
                itemName = this.fileNameGenerator.GetNextName(itemName, entryType);
                LocalPath candidatePath = initialPath.ReplaceLastSegment(itemName);
                if (this.IsPathAvailable(candidatePath))
                {
                    return candidatePath;
                }
            }
        }
    }
}
