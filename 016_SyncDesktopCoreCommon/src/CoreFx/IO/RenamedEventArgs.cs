/*
 * Carries the data of a rename: the new full path and name go through the base class, and the old
 * full path and name are added, all fixed at construction.
 */
namespace Sync.Desktop.Core.CoreFx.IO
{
    public delegate void RenamedEventHandler(object sender, RenamedEventArgs e);

    public class RenamedEventArgs : FileSystemEventArgs
    {
        public RenamedEventArgs(WatcherChangeTypes changeType, string fullPath, string name, string oldFullPath, string oldName)
            : base(changeType, fullPath, name)
        {
            OldFullPath = oldFullPath;
            OldName = oldName;
        }

        public string OldFullPath { get; private set; }

        public string OldName { get; private set; }
    }
}
