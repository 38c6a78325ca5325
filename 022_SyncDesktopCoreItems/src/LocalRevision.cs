/*
 * Wraps a non-negative long revision number as a value type whose equality is by number alone.
 * Increment returns a new value and leaves the original unchanged.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Items
{
    public struct LocalRevision : IEquatable<LocalRevision>
    {
        private readonly long revision;

        public LocalRevision(long revision)
        {
            Guard.Requires(revision >= 0, "revision");

            this.revision = revision;
        }

        public long Value { get { return revision; } }

        public static bool operator ==(LocalRevision left, LocalRevision right)
        {
            // Resolves to the static object.Equals, which boxes both operands and reaches the
            // Equals(object) override below, then the revision comparison.
            return Equals(left, right);
        }

        public static bool operator !=(LocalRevision left, LocalRevision right)
        {
            return !Equals(left, right);
        }

        public LocalRevision Increment()
        {
            // This goes through the constructor, so the non-negative rule applies. Incrementing
            // long.MaxValue cannot produce a valid revision.
            return new LocalRevision(revision + 1);
        }

        public bool Equals(LocalRevision other)
        {
            return this.revision == other.revision;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj is LocalRevision && Equals((LocalRevision) obj);
        }

        public override int GetHashCode()
        {
            return revision.GetHashCode();
        }
    }
}
