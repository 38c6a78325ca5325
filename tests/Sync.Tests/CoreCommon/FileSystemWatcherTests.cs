using System;
using System.IO;
using System.Threading;
using Xunit;
using FileSystemEventArgs = Sync.Desktop.Core.CoreFx.IO.FileSystemEventArgs;
using FileSystemWatcher = Sync.Desktop.Core.CoreFx.IO.FileSystemWatcher;
using NotifyFilters = Sync.Desktop.Core.CoreFx.IO.NotifyFilters;
using WatcherChangeTypes = Sync.Desktop.Core.CoreFx.IO.WatcherChangeTypes;

namespace Sync.Tests.CoreCommon
{
    public class FileSystemWatcherTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "corecommon-watch-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void RaisesCreatedAndDeletedForRealChanges()
        {
            Directory.CreateDirectory(root);
            FileSystemEventArgs created = null;
            FileSystemEventArgs deleted = null;
            using (var createdSignal = new ManualResetEventSlim())
            using (var deletedSignal = new ManualResetEventSlim())
            using (var watcher = new FileSystemWatcher(root) { NotifyFilter = NotifyFilters.FileName, EnableRaisingEvents = true })
            {
                watcher.Created += (s, e) => { created = e; createdSignal.Set(); };
                watcher.Deleted += (s, e) => { deleted = e; deletedSignal.Set(); };

                File.WriteAllText(Path.Combine(root, "a.txt"), "x");
                Assert.True(createdSignal.Wait(TimeSpan.FromSeconds(10)));
                File.Delete(Path.Combine(root, "a.txt"));
                Assert.True(deletedSignal.Wait(TimeSpan.FromSeconds(10)));
            }

            Assert.Equal(WatcherChangeTypes.Created, created.ChangeType);
            Assert.Equal(Path.Combine(root, "a.txt"), created.FullPath);
            Assert.Equal(WatcherChangeTypes.Deleted, deleted.ChangeType);
            Assert.Equal(Path.Combine(root, "a.txt"), deleted.FullPath);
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
