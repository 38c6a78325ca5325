/*
 * Turns Linux inotify records into Created, Deleted, Changed, Renamed and Error events shaped like
 * those of System.IO.FileSystemWatcher. Switching EnableRaisingEvents on builds a Reader, which
 * opens an inotify handle, watches the root and, with IncludeSubdirectories, every folder under
 * it, then starts a background thread that polls and reads the handle. Each buffer read is split
 * into records and passed to Dispatch, which maps the watch number back to its folder through the
 * Reader's folders map, pairs MovedFrom and MovedTo halves by cookie into a rename, and filters
 * through Watches before raising. Switching it off only sets a flag, and the thread closes the
 * handle within one poll timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Mono.Unix.Native;
using NLog;

namespace Sync.Desktop.Core.CoreFx.IO
{
    /// <summary>
    /// Watches a folder, and with IncludeSubdirectories the folders under it, through Linux inotify
    /// (the programs run under Mono on Linux). One thread reads the changes and raises their events
    /// in the order they happened. A subfolder that is gone before its watch is added is skipped,
    /// and a lost event queue raises Error, so that the caller scans again.
    /// </summary>
    public class FileSystemWatcher : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Bits of the inotify event mask; one record can carry several, such as InCreate together
        /// with InIsDir for a new folder.
        /// </summary>
        private const uint InModify = 0x2;
        private const uint InAttrib = 0x4;
        private const uint InMovedFrom = 0x40;
        private const uint InMovedTo = 0x80;
        private const uint InCreate = 0x100;
        private const uint InDelete = 0x200;
        private const uint InQueueOverflow = 0x4000;
        private const uint InIgnored = 0x8000;
        private const uint InIsDir = 0x40000000;
        /// <summary>
        /// Mask for every inotify_add_watch: the six change kinds, plus flags to watch only
        /// folders, not follow a final symbolic link, and stop reporting children once they are
        /// unlinked; overflow and ignored records come without being asked for.
        /// </summary>
        private const uint WatchedChanges = InModify | InAttrib | InMovedFrom | InMovedTo | InCreate | InDelete
            | 0x1000000 /* IN_ONLYDIR */ | 0x2000000 /* IN_DONT_FOLLOW */ | 0x4000000 /* IN_EXCL_UNLINK */;
        private const int InCloseOnExec = 0x80000;
        /// <summary>
        /// Size of the fixed inotify_event header: watch number at offset 0, mask at 4, cookie at 8
        /// and name length at 12, followed by that many name bytes.
        /// </summary>
        private const int EventHeaderSize = 16;

        private readonly string path;
        /// <summary>
        /// Non-null exactly while events are on; each on/off cycle gets a new Reader with its own
        /// handle and thread.
        /// </summary>
        private Reader reader;

        public FileSystemWatcher(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new ArgumentException("The folder '" + path + "' does not exist.", "path");
            }

            // Trailing slashes are dropped so that NameOf can cut the root off by its length; a
            // one-character path such as "/" is kept. E.g. "/data/sync/" becomes "/data/sync".
            this.path = path.Length > 1 ? path.TrimEnd('/') : path;
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
        }

        public event FileSystemEventHandler Changed;

        public event FileSystemEventHandler Created;

        public event FileSystemEventHandler Deleted;

        public event RenamedEventHandler Renamed;

        public event ErrorEventHandler Error;

        public NotifyFilters NotifyFilter { get; set; }

        public bool IncludeSubdirectories { get; set; }

        public bool EnableRaisingEvents
        {
            get { return reader != null; }
            set
            {
                // Setting true again keeps the running Reader; if the Reader constructor throws
                // IOException, reader stays null.
                if (value && reader == null)
                {
                    reader = new Reader(this);
                }
                else if (!value && reader != null)
                {
                    // Stop only sets a flag: the old thread closes its handle on its own within
                    // about 250 ms, and a new Reader started meanwhile has its own handle.
                    reader.Stop();
                    reader = null;
                }
            }
        }

        public void Dispose()
        {
            EnableRaisingEvents = false;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int inotify_init1(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int inotify_add_watch(int fd, string pathname, uint mask);

        [DllImport("libc", SetLastError = true)]
        private static extern int inotify_rm_watch(int fd, int wd);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        /// <summary>
        /// An event passes when its entry kind is selected (FileName for files, DirectoryName for
        /// folders) and some filter the change touches is selected: a modify touches LastWrite or
        /// Size, an attribute change touches Attributes, CreationTime, LastWrite or Security, and
        /// other changes count as touching any selected filter. E.g. with the default
        /// FileName|DirectoryName|LastWrite, a file attribute change passes through LastWrite; with
        /// FileName alone it is dropped.
        /// </summary>
        private bool Watches(bool isFolder, uint change)
        {
            var changedBy = (change & InModify) != 0 ? NotifyFilters.LastWrite | NotifyFilters.Size
                : (change & InAttrib) != 0 ? NotifyFilters.Attributes | NotifyFilters.CreationTime | NotifyFilters.LastWrite | NotifyFilters.Security
                : NotifyFilter;
            return (NotifyFilter & (isFolder ? NotifyFilters.DirectoryName : NotifyFilters.FileName)) != 0 && (NotifyFilter & changedBy) != 0;
        }

        /// <summary>
        /// Returns the path relative to the root: with root "/data/sync", "/data/sync/a/b.txt"
        /// gives "a/b.txt".
        /// </summary>
        private string NameOf(string fullPath)
        {
            return fullPath.Substring(path.Length).TrimStart('/');
        }

        private void RaiseError(Exception exception)
        {
            Error?.Invoke(this, new ErrorEventArgs(exception));
        }

        /// <summary>One watch from start to stop: its inotify handle, the folders it watches and the thread that reads it.</summary>
        private sealed class Reader
        {
            private readonly FileSystemWatcher watcher;
            private readonly int handle;
            /// <summary>
            /// Maps each inotify watch number to the full path of its folder. Filled by the
            /// constructor before the thread starts and afterwards touched only on that thread, so
            /// it needs no lock.
            /// </summary>
            private readonly Dictionary<int, string> folders = new Dictionary<int, string>();
            /// <summary>
            /// Volatile so that Stop, called on another thread, is seen by the loop and by Raise.
            /// </summary>
            private volatile bool stopped;
            /// <summary>
            /// A MovedFrom half waiting for the MovedTo with the same cookie; null when none is
            /// pending.
            /// </summary>
            private string movedFrom;
            private uint movedFromCookie;
            private bool movedFromIsFolder;

            public Reader(FileSystemWatcher watcher)
            {
                this.watcher = watcher;
                // Close-on-exec keeps the handle out of child processes.
                handle = inotify_init1(InCloseOnExec);
                if (handle < 0 || !AddFolder(watcher.path))
                {
                    string error = "Cannot watch '" + watcher.path + "': " + Stdlib.GetLastError() + ".";
                    Syscall.close(handle);
                    throw new IOException(error);
                }

                new Thread(Run) { IsBackground = true, Name = "FileSystemWatcher " + watcher.path }.Start();
            }

            public void Stop()
            {
                stopped = true;
            }

            /// <summary>
            /// Returns false only when this folder's own watch can't be added; a failing subfolder
            /// is skipped, and a listing error ends the recursion at that level. Adding a watch for
            /// an already watched folder yields the same number, so the map entry is overwritten
            /// rather than doubled.
            /// </summary>
            private bool AddFolder(string folder)
            {
                int watch = inotify_add_watch(handle, folder, WatchedChanges);
                if (watch < 0)
                {
                    return false;
                }

                folders[watch] = folder;
                if (watcher.IncludeSubdirectories)
                {
                    try
                    {
                        foreach (string subfolder in Directory.GetDirectories(folder))
                        {
                            AddFolder(subfolder);
                        }
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        // the folder went away or can't be listed: its watch ends with it
                    }
                }

                return true;
            }

            private void Run()
            {
                var buffer = new byte[64 * 1024];
                var poll = new[] { new Pollfd { fd = handle, events = PollEvents.POLLIN } };
                try
                {
                    while (!stopped)
                    {
                        // Waits at most 250 ms, so Stop is noticed within that time even when
                        // nothing changes.
                        int ready = Syscall.poll(poll, 250);
                        // A timeout gives 0 and the loop polls again; a poll error keeps its
                        // negative value and is checked below like a read error.
                        long count = ready > 0 ? (long)read(handle, buffer, (IntPtr)buffer.Length) : ready;
                        // EINTR means a signal interrupted the call and is simply retried; any
                        // other error ends the thread through the catch.
                        if (count < 0 && Stdlib.GetLastError() != Errno.EINTR)
                        {
                            throw new IOException("Cannot read the changes of '" + watcher.path + "': " + Stdlib.GetLastError() + ".");
                        }

                        // Each record takes 16 header bytes plus its name length, whose padding
                        // NULs are trimmed. E.g. a record naming "a.txt" with length 16 takes 32
                        // bytes, and the next one starts 32 bytes further on.
                        for (int position = 0; position + EventHeaderSize <= count; )
                        {
                            int length = BitConverter.ToInt32(buffer, position + 12);
                            Dispatch(BitConverter.ToInt32(buffer, position), BitConverter.ToUInt32(buffer, position + 4),
                                BitConverter.ToUInt32(buffer, position + 8), Encoding.UTF8.GetString(buffer, position + EventHeaderSize, length).TrimEnd('\0'));
                            position += EventHeaderSize + length;
                        }

                        // a move's two halves come in one read: a half left over moved in or out of the watched folders
                        EndMoveFrom();
                    }
                }
                catch (Exception e)
                {
                    // the watch ends here: the caller hears of it and scans again
                    Raise(() => watcher.RaiseError(e));
                }
                finally
                {
                    // Closed on the reading thread, after the loop has ended through Stop or an
                    // error.
                    Syscall.close(handle);
                }
            }

            private void Dispatch(int watch, uint change, uint cookie, string name)
            {
                // Overflow records carry no valid watch number, so they are checked before the
                // lookup, which would drop them.
                if ((change & InQueueOverflow) != 0)
                {
                    Raise(() => watcher.RaiseError(new IOException("Too many changes at once in '" + watcher.path + "': some were lost.")));
                    return;
                }

                string folder;
                // Drops records of watches already removed, e.g. still queued after EndMoveFrom
                // called inotify_rm_watch.
                if (!folders.TryGetValue(watch, out folder))
                {
                    return;
                }

                // The kernel ends a watch with InIgnored when its folder is deleted or the watch
                // is removed; the number may be reused later, so the entry has to go.
                if ((change & InIgnored) != 0)
                {
                    folders.Remove(watch);
                    return;
                }

                // An empty name means a change to the watched folder itself, which its parent's
                // watch reports under the folder's name.
                if (name.Length == 0)
                {
                    return;
                }

                string fullPath = Path.Combine(folder, name);
                bool isFolder = (change & InIsDir) != 0;
                // Any record other than the matching MovedTo closes a pending MovedFrom as a move
                // out of the tree. E.g. MovedFrom "a" with cookie 7 followed by Create "b" raises
                // Deleted for "a" before Created for "b".
                if (movedFrom != null && ((change & InMovedTo) == 0 || cookie != movedFromCookie))
                {
                    EndMoveFrom();
                }

                // Nothing is raised yet; the rename or the delete comes with the next record or at
                // the end of the read.
                if ((change & InMovedFrom) != 0)
                {
                    movedFrom = fullPath;
                    movedFromCookie = cookie;
                    movedFromIsFolder = isFolder;
                }
                else if ((change & InMovedTo) != 0 && movedFrom != null)
                {
                    string oldPath = movedFrom;
                    movedFrom = null;
                    // Watches under the moved folder keep their numbers, so only their stored
                    // paths are rewritten. E.g. moving "/r/a" to "/r/b" turns the entry "/r/a/c"
                    // into "/r/b/c".
                    foreach (var moved in WatchesIn(oldPath))
                    {
                        folders[moved.Key] = fullPath + moved.Value.Substring(oldPath.Length);
                    }

                    if (watcher.Watches(isFolder, change))
                    {
                        Raise(() => watcher.Renamed?.Invoke(watcher, new RenamedEventArgs(WatcherChangeTypes.Renamed, fullPath, watcher.NameOf(fullPath), oldPath, watcher.NameOf(oldPath))));
                    }
                }
                else if ((change & (InCreate | InMovedTo)) != 0)
                {
                    // Reached for InCreate and for a MovedTo with no pending MovedFrom, a move
                    // into the tree, which counts as a creation; a new folder gets its watches.
                    if (isFolder && watcher.IncludeSubdirectories)
                    {
                        AddFolder(fullPath);
                    }

                    RaiseFileSystemEvent(watcher.Created, isFolder, change, WatcherChangeTypes.Created, fullPath);
                }
                else if ((change & InDelete) != 0)
                {
                    RaiseFileSystemEvent(watcher.Deleted, isFolder, change, WatcherChangeTypes.Deleted, fullPath);
                }
                else
                {
                    // Modify and attribute changes land here.
                    RaiseFileSystemEvent(watcher.Changed, isFolder, change, WatcherChangeTypes.Changed, fullPath);
                }
            }

            /// <summary>A move out of the watched folders: the moved folder's watches end, and it counts as deleted.</summary>
            private void EndMoveFrom()
            {
                // Called for an unmatched MovedFrom and after each read, so a move out raises
                // Deleted even when no record follows it.
                if (movedFrom == null)
                {
                    return;
                }

                string oldPath = movedFrom;
                movedFrom = null;
                foreach (var moved in WatchesIn(oldPath))
                {
                    // The folder is outside the tree now, so its watches and those under it go;
                    // the InIgnored records that follow find no entry and are dropped.
                    inotify_rm_watch(handle, moved.Key);
                    folders.Remove(moved.Key);
                }

                // InDelete is passed as the change so that Watches filters it as a delete.
                RaiseFileSystemEvent(watcher.Deleted, movedFromIsFolder, InDelete, WatcherChangeTypes.Deleted, oldPath);
            }

            /// <summary>The watches of a folder and of the folders under it.</summary>
            private List<KeyValuePair<int, string>> WatchesIn(string folder)
            {
                // The "/" boundary keeps "/r/ab" out of the matches for "/r/a"; ToList copies
                // them, so callers can change the map while looping.
                return folders.Where(f => f.Value == folder || f.Value.StartsWith(folder + "/", StringComparison.Ordinal)).ToList();
            }

            private void RaiseFileSystemEvent(FileSystemEventHandler handler, bool isFolder, uint change, WatcherChangeTypes changeType, string fullPath)
            {
                if (watcher.Watches(isFolder, change))
                {
                    Raise(() => handler?.Invoke(watcher, new FileSystemEventArgs(changeType, fullPath, watcher.NameOf(fullPath))));
                }
            }

            /// <summary>
            /// Raises nothing after Stop, and logs a handler's exception, including one from Error,
            /// so that it cannot end the reading thread.
            /// </summary>
            private void Raise(Action raise)
            {
                if (stopped)
                {
                    return;
                }

                try
                {
                    raise();
                }
                catch (Exception e)
                {
                    Logger.Error(e, "A file system event handler of '{0}' failed.", watcher.path);
                }
            }
        }
    }
}
