using System;

namespace Sync.Desktop.Core.CoreFx.IO
{
    /// <summary>
    /// Watches a folder through System.IO.FileSystemWatcher and raises its events with this
    /// namespace's event arguments.
    /// </summary>
    public class FileSystemWatcher : IDisposable
    {
        private readonly System.IO.FileSystemWatcher watcher;

        public FileSystemWatcher(string path)
        {
            watcher = new System.IO.FileSystemWatcher(path);
            watcher.Changed += (s, e) => Raise(Changed, e);
            watcher.Created += (s, e) => Raise(Created, e);
            watcher.Deleted += (s, e) => Raise(Deleted, e);
            watcher.Renamed += (s, e) => Renamed?.Invoke(this, new RenamedEventArgs((WatcherChangeTypes)e.ChangeType, e.FullPath, e.Name, e.OldFullPath, e.OldName));
            watcher.Error += (s, e) => Error?.Invoke(this, new ErrorEventArgs(e.GetException()));
        }

        public event FileSystemEventHandler Changed;

        public event FileSystemEventHandler Created;

        public event FileSystemEventHandler Deleted;

        public event RenamedEventHandler Renamed;

        public event ErrorEventHandler Error;

        public NotifyFilters NotifyFilter
        {
            get { return (NotifyFilters)watcher.NotifyFilter; }
            set { watcher.NotifyFilter = (System.IO.NotifyFilters)value; }
        }

        public bool IncludeSubdirectories
        {
            get { return watcher.IncludeSubdirectories; }
            set { watcher.IncludeSubdirectories = value; }
        }

        public bool EnableRaisingEvents
        {
            get { return watcher.EnableRaisingEvents; }
            set { watcher.EnableRaisingEvents = value; }
        }

        public void Dispose()
        {
            watcher.Dispose();
        }

        private void Raise(FileSystemEventHandler handler, System.IO.FileSystemEventArgs e)
        {
            handler?.Invoke(this, new FileSystemEventArgs((WatcherChangeTypes)e.ChangeType, e.FullPath, e.Name));
        }
    }
}
