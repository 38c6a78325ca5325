/*
 * Carries the data of one created, deleted or changed entry: its change kind, full path and name
 * relative to the watched folder, all set once by the constructor.
 */
using System;

namespace Sync.Desktop.Core.CoreFx.IO
{
    public delegate void FileSystemEventHandler(object sender, FileSystemEventArgs e);

    public class FileSystemEventArgs : EventArgs
    {
        public FileSystemEventArgs(WatcherChangeTypes changeType, string fullPath, string name)
        {
            ChangeType = changeType;
            FullPath = fullPath;
            Name = name;
        }

        public WatcherChangeTypes ChangeType { get; private set; }

        public string FullPath { get; private set; }

        public string Name { get; private set; }
    }
}
