/*
 * Calls Remove for each given path found in map; other paths are skipped.
 */
using System.Linq;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Watchers {
    public partial class WindowsWatcherManager {
        private partial class WatcherSet {
            public void RemoveWatcherPaths(string[] watchedPaths) {
                // ToArray completes the ContainsKey filter before any Remove call runs.
                watchedPaths.Where(map.ContainsKey).ToArray().ForEach(Remove);
            }
        }
    }
}
