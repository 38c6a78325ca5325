namespace Sync.Common.Entities.FileSystem
{
    using System;
    using System.Collections.Generic;

    using Sync.Common.Contracts;

    /// <summary>
    /// Compares paths segment by segment with a string comparer.
    /// </summary>
    public abstract class PathComparer : IEqualityComparer<Path>
    {
        protected PathComparer(StringComparer segmentComparer)
        {
            Guard.NotNull(segmentComparer, "segmentComparer");

            this.SegmentComparer = segmentComparer;
        }

        /// <summary>
        /// Gets the comparer of single segments.
        /// </summary>
        public StringComparer SegmentComparer { get; }

        public bool Equals(Path x, Path y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null) || x.SegmentCount != y.SegmentCount
                || x.InternalGetHashCode(this) != y.InternalGetHashCode(this))
            {
                return false;
            }

            // Walks both paths up to their roots; the parents are often the same cached instances.
            for (; !ReferenceEquals(x, y); x = x.Parent, y = y.Parent)
            {
                if (!this.SegmentComparer.Equals(x.Name, y.Name))
                {
                    return false;
                }
            }

            return true;
        }

        public int GetHashCode(Path obj)
        {
            Guard.NotNull(obj, "obj");

            var nameHashCode = this.SegmentComparer.GetHashCode(obj.Name);
            return obj.Parent == null ? nameHashCode : unchecked((obj.Parent.InternalGetHashCode(this) * 397) ^ nameHashCode);
        }
    }
}
