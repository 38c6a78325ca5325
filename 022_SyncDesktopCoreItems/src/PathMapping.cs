/*
 * Pairs an item's server path with its local path, using null-safe value equality over both.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    /// <summary>The server path of an item and the local path it is mapped to (<c>null</c> when not mapped locally).</summary>
    public sealed class PathMapping : IEquatable<PathMapping>
    {
        /// <summary>
        /// Neither path is checked; Append, however, needs ServerPath to be set.
        /// </summary>
        public PathMapping(ServerPath serverPath, LocalPath localPath)
        {
            ServerPath = serverPath;
            LocalPath = localPath;
        }

        public ServerPath ServerPath { get; private set; }

        public LocalPath LocalPath { get; private set; }

        public PathMapping Append(string name)
        {
            // Both sides get the same name: (/s/a, local x) plus "b" gives (/s/a/b, local x\b),
            // and a null local path stays null.
            return new PathMapping(ServerPath.Append(name), LocalPath?.Append(name));
        }

        public static bool operator ==(PathMapping left, PathMapping right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(PathMapping left, PathMapping right)
        {
            return !Equals(left, right);
        }

        public bool Equals(PathMapping other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // The static Equals treats two nulls as equal, so two unmapped items with the same
            // server path are equal.
            return Equals(ServerPath, other.ServerPath) && Equals(LocalPath, other.LocalPath);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PathMapping);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null side hashes as 0, in line with Equals treating null as equal to null.
                return ((ServerPath?.GetHashCode() ?? 0) * 397) ^ (LocalPath?.GetHashCode() ?? 0);
            }
        }

        public override string ToString() => $"ServerPath: '{ServerPath}', LocalPath: '{LocalPath}'";
    }
}
