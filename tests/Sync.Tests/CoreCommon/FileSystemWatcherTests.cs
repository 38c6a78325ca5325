/*
 * Tests the project's own FileSystemWatcher from Sync.Desktop.Core.CoreFx.IO; the using aliases
 * make the unqualified names refer to its types instead of System.IO's. Each test watches a fresh
 * temporary root and records event arguments in handlers. It waits up to ten seconds on a
 * ManualResetEventSlim for each expected event, and asserts on what it recorded once the watcher
 * is disposed. The tests cover plain create and delete events, watching that survives rapid
 * subfolder churn, and a renamed subfolder whose later changes are reported under the new path.
 * Dispose removes the root.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;
using FileSystemEventArgs = Sync.Desktop.Core.CoreFx.IO.FileSystemEventArgs;
using RenamedEventArgs = Sync.Desktop.Core.CoreFx.IO.RenamedEventArgs;
using FileSystemWatcher = Sync.Desktop.Core.CoreFx.IO.FileSystemWatcher;
using NotifyFilters = Sync.Desktop.Core.CoreFx.IO.NotifyFilters;
using WatcherChangeTypes = Sync.Desktop.Core.CoreFx.IO.WatcherChangeTypes;

namespace Sync.Tests.CoreCommon
{
    public class FileSystemWatcherTests : IDisposable
    {
        /// <summary>
        /// A new GUID is used per test instance, so the tests never watch each other's folders.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "corecommon-watch-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void RaisesCreatedAndDeletedForRealChanges()
        {
            Directory.CreateDirectory(root);
            FileSystemEventArgs created = null;
            FileSystemEventArgs deleted = null;
            // Events arrive asynchronously, so each handler stores its arguments and then sets a
            // signal for the test to wait on.
            using (var createdSignal = new ManualResetEventSlim())
            using (var deletedSignal = new ManualResetEventSlim())
            using (var watcher = new FileSystemWatcher(root) { NotifyFilter = NotifyFilters.FileName, EnableRaisingEvents = true })
            {
                // The handlers are attached before any file is touched, so the events this test
                // causes cannot be missed.
                watcher.Created += (s, e) => { created = e; createdSignal.Set(); };
                watcher.Deleted += (s, e) => { deleted = e; deletedSignal.Set(); };

                File.WriteAllText(Path.Combine(root, "a.txt"), "x");
                // The test waits for Created before deleting, so the two events are observed one
                // at a time; Wait returns false after ten seconds, which fails the assert instead
                // of hanging the test.
                Assert.True(createdSignal.Wait(TimeSpan.FromSeconds(10)));
                File.Delete(Path.Combine(root, "a.txt"));
                Assert.True(deletedSignal.Wait(TimeSpan.FromSeconds(10)));
            }

            // Asserted after the using block has disposed the watcher, when no handler can still
            // overwrite the recorded arguments.
            Assert.Equal(WatcherChangeTypes.Created, created.ChangeType);
            Assert.Equal(Path.Combine(root, "a.txt"), created.FullPath);
            Assert.Equal(WatcherChangeTypes.Deleted, deleted.ChangeType);
            Assert.Equal(Path.Combine(root, "a.txt"), deleted.FullPath);
        }

        [Fact]
        public void KeepsWatchingAfterASubfolderIsCreatedAndDeletedAtOnce()
        {
            Directory.CreateDirectory(root);
            using (var created = new ManualResetEventSlim())
            using (var watcher = new FileSystemWatcher(root) { NotifyFilter = NotifyFilters.FileName, IncludeSubdirectories = true, EnableRaisingEvents = true })
            {
                // Only after.txt sets the signal, so events from the probe folder cannot satisfy
                // the wait.
                watcher.Created += (s, e) => { if (e.Name == "after.txt") created.Set(); };

                // as the access check of the sync folder does at every start
                for (int i = 0; i < 1000; i++)
                {
                    // Each pass creates and removes the same subfolder immediately, a thousand
                    // times, while the watcher covers subdirectories.
                    Directory.CreateDirectory(Path.Combine(root, "probe"));
                    Directory.Delete(Path.Combine(root, "probe"));
                }
                // Written after the churn; its Created event shows the watcher still reports
                // changes.
                File.WriteAllText(Path.Combine(root, "after.txt"), "x");

                Assert.True(created.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void ARenamedSubfolderReportsItsOldPathAndTheChangesInItUnderItsNewPath()
        {
            // The subfolder exists before watching starts, so the move below is the first change
            // under the root.
            Directory.CreateDirectory(Path.Combine(root, "old"));
            RenamedEventArgs renamed = null;
            FileSystemEventArgs created = null;
            using (var renamedSignal = new ManualResetEventSlim())
            using (var createdSignal = new ManualResetEventSlim())
            using (var watcher = new FileSystemWatcher(root) { NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName, IncludeSubdirectories = true, EnableRaisingEvents = true })
            {
                watcher.Renamed += (s, e) => { renamed = e; renamedSignal.Set(); };
                watcher.Created += (s, e) => { created = e; createdSignal.Set(); };

                Directory.Move(Path.Combine(root, "old"), Path.Combine(root, "new"));
                Assert.True(renamedSignal.Wait(TimeSpan.FromSeconds(10)));
                // The file is written only once the rename has been seen, so its event must carry
                // the new folder's path.
                File.WriteAllText(Path.Combine(root, "new", "a.txt"), "x");
                Assert.True(createdSignal.Wait(TimeSpan.FromSeconds(10)));
            }

            // The rename must report both paths: OldFullPath for "old" and FullPath for "new".
            Assert.Equal(Path.Combine(root, "old"), renamed.OldFullPath);
            Assert.Equal(Path.Combine(root, "new"), renamed.FullPath);
            Assert.Equal(Path.Combine(root, "new", "a.txt"), created.FullPath);
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }
    }
}
