using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Engine.Impl.TaskAggregation {
    /// <summary>
    /// Information about organizing items to root
    /// </summary>
    internal class RootingResult {
        /// <summary>
        /// Initializes new instance
        /// </summary>
        public RootingResult(List<ItemDto> ignoredItems, IDictionary<ServerPath, SortedSet<ItemDto>> rootedItems, IDictionary<ServerPath, long> fileSpaceRevisions) {
            Guard.NotNull(ignoredItems, "ignoredItems");
            Guard.NotNull(rootedItems, "rootedItems");
            Guard.NotNull(fileSpaceRevisions, "fileSpaceRevisions");

            IgnoredItems = ignoredItems;
            RootedItems = rootedItems;
            FileSpaceRevisions = fileSpaceRevisions;
        }

        /// <summary>
        /// Read-only property containing items that were ignored
        /// </summary>
        public List<ItemDto> IgnoredItems { get; private set; }

        /// <summary>
        /// Newly organized items
        /// </summary>
        public IDictionary<ServerPath, SortedSet<ItemDto>> RootedItems { get; private set; }

        /// <summary>
        /// Revisions of filespaces
        /// </summary>
        public IDictionary<ServerPath, long> FileSpaceRevisions { get; private set; }
    }
}
