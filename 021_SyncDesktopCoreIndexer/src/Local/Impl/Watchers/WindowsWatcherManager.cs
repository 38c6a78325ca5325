/*
 * Watches local folders and republishes their changes, passing every change through an
 * IWatcherEventAggregator before subscribers see it. One WatcherSet watches folder names and
 * another watches file names and writes, each with one FileSystemWatcher per root that includes
 * subfolders. Path changes are applied to both sets under the service Lock, and failures are
 * wrapped in WatcherException. Each raw event travels from the set, through OnWatcherEvent, to the
 * aggregator, and comes back through AggregatedWatcherEvent before WatcherEvent is raised. Error
 * notices skip the aggregator and go out directly as WatcherEventsMissed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Services.Impl;
using NLog;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Watchers {
    public partial class WindowsWatcherManager : Service, IWatcherManager {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly WatcherSet folderWatchers;
        private readonly WatcherSet fileWatchers;
        /// <summary>
        /// Receives every event from both sets. Subscribers get only what it raises back through
        /// AggregatedWatcherEvent.
        /// </summary>
        private readonly IWatcherEventAggregator watcherEventAggregator;

        public WindowsWatcherManager(IFileSystem fileSystem, IWatcherEventAggregator watcherEventAggregator) {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(watcherEventAggregator, "watcherEventAggregator");

            this.watcherEventAggregator = watcherEventAggregator;
            // The subscription is made before the sets exist, so anything the aggregator raises
            // back reaches OnAggregatedWatcherEvent.
            watcherEventAggregator.AggregatedWatcherEvent += OnAggregatedWatcherEvent;

            // Both sets include subfolders, so one watcher per root covers the whole tree beneath
            // it.
            folderWatchers = new WatcherSet(WatcherTargetType.Folder, fileSystem, true);
            folderWatchers.WatcherEvent += OnWatcherEvent;
            folderWatchers.WatcherEventsMissed += OnWatcherEventsMissed;

            fileWatchers = new WatcherSet(WatcherTargetType.File, fileSystem, true);
            fileWatchers.WatcherEvent += OnWatcherEvent;
            fileWatchers.WatcherEventsMissed += OnWatcherEventsMissed;
        }

        public event EventHandler<WatcherEventArgs> WatcherEvent;
        public event EventHandler WatcherEventsMissed;

        /// <summary>
        /// Makes watchedPaths the full set of roots and stores ignoredPaths in both sets. Roots
        /// that are not listed are removed.
        /// </summary>
        public void SetWatchers(string[] watchedPaths, string[] ignoredPaths) {
            Guard.NotNull(watchedPaths, "watchedPaths");
            Guard.NotNull(ignoredPaths, "ignoredPaths");

            try {
                lock (Lock) {
                    folderWatchers.Set(watchedPaths, ignoredPaths);
                    fileWatchers.Set(watchedPaths, ignoredPaths);
                }
            } catch (Exception e) {
                throw new WatcherException("Cannot set folder system watchers.", e);
            }
        }

        public void AddWatchers(string[] watchedPaths) {
            Guard.NotNull(watchedPaths, "watchedPaths");

            try {
                lock (Lock) {
                    folderWatchers.AddWatcherPaths(watchedPaths);
                    fileWatchers.AddWatcherPaths(watchedPaths);
                }
            } catch (Exception e) {
                throw new WatcherException("Cannot add folder system watchers.", e);
            }
        }

        public void RemoveWatchers(string[] watchedPaths) {
            Guard.NotNull(watchedPaths, "watchedPaths");

            try {
                lock (Lock) {
                    folderWatchers.RemoveWatcherPaths(watchedPaths);
                    fileWatchers.RemoveWatcherPaths(watchedPaths);
                }
            } catch (Exception e) {
                throw new WatcherException("Cannot remove folder system watchers.", e);
            }
        }

        /// <summary>
        /// The watchers are disposed under Lock, so they cannot be cleared while SetWatchers or
        /// AddWatchers is running.
        /// </summary>
        protected override void DoStop() {
            lock (Lock) {
                folderWatchers.RemoveAll();
                fileWatchers.RemoveAll();
            }
        }

        /// <summary>
        /// This is the only place WatcherEvent is raised. Events reach subscribers only after the
        /// aggregator has handled them.
        /// </summary>
        private void OnAggregatedWatcherEvent(object sender, WatcherEventArgs e) {
            this.RaiseEvent(WatcherEvent, e);
        }

        /// <summary>
        /// Events from the folder set and the file set both go to the aggregator and are not raised
        /// directly.
        /// </summary>
        private void OnWatcherEvent(object sender, WatcherEventArgs e) {
            watcherEventAggregator.OnWatcherEvent(e);
        }

        /// <summary>
        /// Missed-event notices bypass the aggregator and reach subscribers immediately.
        /// </summary>
        private void OnWatcherEventsMissed(object sender, EventArgs e) {
            this.RaiseEvent(WatcherEventsMissed, e);
        }

        private enum WatcherTargetType {
            File,
            Folder
        }

        private partial class WatcherSet {
            private readonly bool includeSubfolders;
            private readonly WatcherTargetType targetType;
            private readonly IFileSystem fileSystem;
            /// <summary>
            /// One watcher per root. Keys are compared without regard to case.
            /// </summary>
            private readonly Dictionary<string, FileSystemWatcher> map =
                new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Replaced on each Set. IsIgnoredPath reads it from the watcher callbacks.
            /// </summary>
            private string[] ignoredPaths;

            public WatcherSet(WatcherTargetType targetType, IFileSystem fileSystem, bool includeSubfolders) {
                this.targetType = targetType;
                this.fileSystem = fileSystem;
                this.includeSubfolders = includeSubfolders;
            }

            public event EventHandler<WatcherEventArgs> WatcherEvent;
            public event EventHandler WatcherEventsMissed;

            /// <summary>
            /// Only roots whose folder exists and that are not yet mapped get a watcher. Existing
            /// watchers and ignore entries stay untouched.
            /// </summary>
            public void AddWatcherPaths(string[] watchedPaths) {
                Guard.NotNull(watchedPaths, "watchedPaths");

                watchedPaths.Where(path => !map.ContainsKey(path) && fileSystem.FolderExists(path)).
                    ToArray().ForEach(Add);
            }

            /// <summary>
            /// The ignore list is swapped before any watcher is added, so new watchers filter with
            /// the new prefixes.
            /// </summary>
            public void Set(string[] watchedPaths, string[] ignoredPaths) {
                Guard.NotNull(watchedPaths, "watchedPaths");
                Guard.NotNull(ignoredPaths, "ignoredPaths");

                this.ignoredPaths = ignoredPaths;

                // Collapses duplicates that differ only in case, so each root is added once.
                var newPaths = new HashSet<string>(watchedPaths, StringComparer.OrdinalIgnoreCase);

                newPaths.Where(path => !map.ContainsKey(path) && fileSystem.FolderExists(path)).
                    ToArray().ForEach(Add);

                // ToArray snapshots the keys before Remove changes the map, which avoids modifying
                // the dictionary during enumeration.
                map.Keys.Where(path => !newPaths.Contains(path)).ToArray().ForEach(Remove);
            }

            public void RemoveAll() {
                map.Values.ForEach(watcher => watcher.Dispose());
                map.Clear();
            }

            /// <summary>
            /// Renamed events never reach this method because they have their own handler. Any
            /// value other than Created, Changed or Deleted throws.
            /// </summary>
            private static WatcherChangeType ConvertChangeType(WatcherChangeTypes changeType) {
                switch (changeType) {
                    case WatcherChangeTypes.Created:
                        return WatcherChangeType.Created;
                    case WatcherChangeTypes.Changed:
                        return WatcherChangeType.Changed;
                    case WatcherChangeTypes.Deleted:
                        return WatcherChangeType.Deleted;
                    default:
                        throw new ArgumentOutOfRangeException("changeType");
                }
            }

            private void Add(string path) {
                // The callers filter the whole array before adding, so two spellings of one root
                // that differ only in case both arrive here. This check prevents a duplicate-key
                // exception.
                if (map.ContainsKey(path)) {
                    return;
                }

                try {
                    Logger.Debug("Adding file system watcher for '{0}'. TargetType = {1}. Include SubFolders = {2}.",
                        path, targetType, includeSubfolders);

                    // The notify filter depends on the target type. Folders use DirectoryName,
                    // files use FileName and LastWrite, and both add CreationTime and Attributes.
                    var watcher = new FileSystemWatcher(path) {
                        NotifyFilter =
                            (targetType == WatcherTargetType.Folder ?
                            NotifyFilters.DirectoryName :
                            NotifyFilters.FileName | NotifyFilters.LastWrite) |
                            NotifyFilters.CreationTime |
                            NotifyFilters.Attributes,
                        IncludeSubdirectories = includeSubfolders,
                        EnableRaisingEvents = true
                    };

                    if (targetType == WatcherTargetType.File)
                        watcher.Changed += OnFileSystemEvent;

                    watcher.Created += OnFileSystemEvent;
                    watcher.Deleted += OnFileSystemEvent;
                    watcher.Renamed += OnRenamed;
                    watcher.Error += OnError;

                    // The map entry is made only after construction and subscription succeed. A
                    // root that failed is retried on the next Set or AddWatcherPaths.
                    map.Add(path, watcher);
                } catch (Exception e) {
                    Logger.ErrorException(e,
                        "Cannot add file system watcher for '{0}'.", path);
                }
            }

            /// <summary>
            /// Unknown paths are only logged. Failures are logged rather than thrown, so one bad
            /// root does not stop the others from being removed.
            /// </summary>
            private void Remove(string path) {
                Logger.Debug("Removing file system watcher for '{0}'. TargetType = {1}.", path, targetType);

                try {
                    FileSystemWatcher watcher;

                    if (map.TryGetValue(path, out watcher)) {
                        map.Remove(path);
                        watcher.Dispose();
                    }
                } catch (Exception e) {
                    Logger.ErrorException(e,
                        "Cannot remove file system watcher for '{0}'.", path);
                }
            }

            /// <summary>
            /// Matches by case-insensitive string prefix against every stored entry. It returns
            /// false when no list has been set.
            /// </summary>
            private bool IsIgnoredPath(string path) {
                if (ignoredPaths == null) {
                    return false;
                }

                foreach (string ignoredPath in ignoredPaths) {
                    if (path.StartsWith(ignoredPath, StringComparison.OrdinalIgnoreCase)) {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// On folder sets, Changed is dropped, so only creation and deletion of folders produce
            /// events.
            /// </summary>
            private void OnFileSystemEvent(object source, FileSystemEventArgs e) {
                if (targetType == WatcherTargetType.Folder && e.ChangeType == WatcherChangeTypes.Changed) {
                    return;
                }

                var path = fileSystem.NormalizePath(e.FullPath);

                if (IsIgnoredPath(path)) {
                    return;
                }

                Logger.Debug("File system event: Path = '{0}', ChangeType = {1}. WatcherTargetType = {2}.",
                    path, e.ChangeType, targetType);

                this.RaiseEvent(WatcherEvent, new WatcherEventArgs(
                    LocalPath.Create(path), ConvertChangeType(e.ChangeType), targetType == WatcherTargetType.Folder));
            }

            /// <summary>
            /// The new path is normalized outside the try block, so it is still available to build
            /// the fallback event in the catch.
            /// </summary>
            private void OnRenamed(object source, RenamedEventArgs e) {
                var path = fileSystem.NormalizePath(e.FullPath);

                try {
                    var oldPath = fileSystem.NormalizePath(e.OldFullPath);

                    // The event is suppressed only when the old and the new path are both ignored.
                    if (IsIgnoredPath(path) && IsIgnoredPath(oldPath)) {
                        return;
                    }

                    Logger.Debug(
                        "File system rename event: Path = '{0}', OldPath = {1}, ChangeType = {2}. WatcherTargetType = {3}.",
                        path, oldPath, e.ChangeType, targetType);

                    this.RaiseEvent(WatcherEvent, new WatcherEventArgs(
                        LocalPath.Create(path), LocalPath.Create(oldPath), targetType == WatcherTargetType.Folder));
                } catch (PathTooLongException ex) {
                    // When a rename path is too long, the rename is not reported. A Changed event
                    // is raised instead for the folder that holds the new path.
                    Logger.Debug(ex, "Got PathTooLongException for rename event.");

                    Logger.Debug("File system rename event: Path = '{0}', ChangeType = {1}. WatcherTargetType = {2}.",
                        path, e.ChangeType, targetType);

                    // Example: a rename ending at "C:\Data\Sub\file.txt" is reported as a Changed
                    // event on the folder "C:\Data\Sub".
                    var parentPath = fileSystem.NormalizePath(fileSystem.GetParentFolderPath(path));

                    // The final true marks this fallback as a folder event, even when the set that
                    // raised it watches files.
                    this.RaiseEvent(WatcherEvent, new WatcherEventArgs(
                        LocalPath.Create(parentPath), WatcherChangeType.Changed, true));
                }
            }

            /// <summary>
            /// The exception is logged at debug level only. Subscribers learn that events may have
            /// been lost, but not the cause.
            /// </summary>
            private void OnError(object source, ErrorEventArgs e) {
                Logger.Debug(e.GetException(), "File system watcher error occurred.");
                this.RaiseEvent(WatcherEventsMissed);
            }
        }
    }
}
