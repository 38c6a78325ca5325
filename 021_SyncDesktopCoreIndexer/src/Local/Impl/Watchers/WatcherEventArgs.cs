/*
 * Carries one local-folder change notification: the changed path, the kind of change, whether it
 * is a folder, and the former path for renames. The rename constructor chains to the general one
 * with Renamed, so OldPath is only set there. Equals, both operators and GetHashCode use the same
 * four values, so separately raised events with matching data count as equal.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Watchers
{
    public class WatcherEventArgs : EventArgs
    {
        public WatcherEventArgs(LocalPath path, WatcherChangeType changeType, bool isFolder)
        {
            // Path is required, while OldPath stays null unless the rename constructor is used.
            Guard.NotNull(path, "path");
            Path = path;
            ChangeType = changeType;
            IsFolder = isFolder;
        }

        public WatcherEventArgs(LocalPath path, LocalPath oldPath, bool isFolder) : this(path, WatcherChangeType.Renamed, isFolder)
        {
            Guard.NotNull(oldPath, "oldPath");
            OldPath = oldPath;
        }

        public LocalPath Path { get; private set; }

        public LocalPath OldPath { get; private set; }

        public bool IsFolder { get; private set; }

        public WatcherChangeType ChangeType { get; private set; }

        public static bool operator == (WatcherEventArgs left, WatcherEventArgs right)
        {

            // Object.Equals returns true for two nulls and false for one null before calling the
            // override, so neither side can throw.
            return Object.Equals(left, right);
        }

        public static bool operator != (WatcherEventArgs left, WatcherEventArgs right)
        {
            return Object.Equals(left, right) == false;
        }

        public override bool Equals(object obj)
        {

            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requiring the exact runtime type keeps equality symmetric between this class and any
            // subclass.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((WatcherEventArgs)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The multiplier 397 mixes each field in order, unchecked lets the products wrap
                // rather than throw, and null paths contribute 0.
                var hashCode = ( ( ( Path != null ? Path.GetHashCode() : 0 ) * 397 ) ^ ( OldPath != null ? OldPath.GetHashCode() : 0 ) );
                hashCode = ( hashCode * 397 ) ^ IsFolder.GetHashCode();
                hashCode = ( hashCode * 397 ) ^ (Int32)ChangeType;

                return hashCode;
            }
        }

        protected bool Equals(WatcherEventArgs other)
        {
            return Object.Equals(Path, other.Path) && Object.Equals(OldPath, other.OldPath) && IsFolder == other.IsFolder && ChangeType == other.ChangeType;
        }
    }
}
