/*
 * Holds a snapshot of a file's versions, together with whether the list is complete and the
 * revision it was read at. The public constructor copies the given sequence and requires a
 * positive revision. Empty() returns an instance with no versions, ContainsAllVersions true and
 * Revision 0, a combination the public constructor cannot produce.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Utils.Attributes;
using Sync.Common.Utils.Collections;

namespace Sync.Desktop.Core.Application.Entities
{
    [Immutable]
    public class FileVersions
    {
        private readonly List<FileVersionInfo> versions;

        private FileVersions()
        {
            versions = new List<FileVersionInfo>();
            ContainsAllVersions = true;
        }

        public FileVersions(IEnumerable<FileVersionInfo> versions, bool containsAllVersions, long revision)
        {
            Guard.NotNull(versions, "versions");
            Guard.Requires(revision > 0, "revision", "revision > 0");

            // Because the sequence is copied, later changes to the caller's collection do not show
            // up in this snapshot.
            this.versions = new List<FileVersionInfo>(versions);
            ContainsAllVersions = containsAllVersions;
            Revision = revision;
        }

        public IEnumerable<FileVersionInfo> Versions
        {
            get
            {
                return versions;
            }
        }

        /// <summary>
        /// True if this collection contains all versions for a file, false otherwise.
        /// </summary>
        public bool ContainsAllVersions
        {
            get;
        }

        public long Revision
        {
            get;
        }

        public static FileVersions Empty()
        {
            return new FileVersions();
        }

        public static bool operator ==(FileVersions left, FileVersions right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FileVersions left, FileVersions right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((FileVersions)obj);
        }

        public override int GetHashCode()
        {
            // Since * binds tighter than ^, this computes (list hash * 397) ^ (Revision hash *
            // 397) ^ ContainsAllVersions hash.
            return CollectionEqualityComparer.GetHashCode(versions) * 397 ^
                   Revision.GetHashCode() * 397 ^ ContainsAllVersions.GetHashCode();
        }

        protected bool Equals(FileVersions other)
        {
            // Version lists are compared through CollectionEqualityComparer. An Empty() snapshot
            // never equals a constructed one, because its Revision is 0 and a constructed one's is
            // at least 1.
            return CollectionEqualityComparer.Equals(versions, other.versions) 
                && ContainsAllVersions == other.ContainsAllVersions && Revision == other.Revision;
        }
    }
}
