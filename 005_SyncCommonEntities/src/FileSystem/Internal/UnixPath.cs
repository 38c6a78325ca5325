/*
 * Models absolute slash-separated paths as a chain of parent paths plus one name segment each,
 * built either by splitting a whole string or from a parent and a single name. Subclasses override
 * the cache and both CreatePath factories so that paths derived by the base class keep their
 * concrete type and comparer. FormatPath rebuilds the text by recursing up the parent chain, and
 * Length computes the same character count without building the string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem.Internal;

namespace Sync.Common.Entities.FileSystem.Internal
{
    internal class UnixPath : LocalPath
    {
        /// <summary>
        /// Defaults to a comparer that is case-insensitive but treats differently normalised
        /// Unicode forms of a name as different.
        /// </summary>
        public UnixPath(string path)
            : this(path, UnicodePathComparer.NormalizationSensitiveCaseInsensitive)
        {
        }

        public UnixPath(string path, IEqualityComparer<Path> pathComparer)
            : base(CreateSplittedPath(path, SeparatorChar), pathComparer)
        {
            Guard.NotNullOrEmpty(path, "path");
            // These checks run only after the base constructor has already split the string, so a
            // string without a leading '/' is rejected here rather than by the splitter.
            Guard.Requires(path[0] == SeparatorChar, "path", string.Format("should starts with '{0}'", SeparatorChar));
        }

        protected UnixPath(UnixPath parent, string name)
            : base(parent, name)
        {
        }

        private static readonly MemoryCache UnixPathsCache = new MemoryCache("Sync.Common.Entities.FileSystem.Paths.Unix");

        public override int Length
        {
            // Adds the segment lengths to one separator per gap between segments, and counts the
            // root as the single '/'. For "/a/bc" that gives 0+1+2 plus 2 separators, which is 5,
            // the length of the formatted text.
            get { return this.Sum(segment => segment.Length) + (this.IsRoot ? 1 : SegmentCount - 1); }
        }

        protected string RootPath
        {
            get { return SeparatorString; }
        }

        protected override MemoryCache PathsCache
        {
            get { return UnixPathsCache; }
        }

        protected override Path CreatePath(Path parentPath, string name)
        {
            return new UnixPath((UnixPath)parentPath, name);
        }

        protected override Path CreatePath(string path)
        {
            // An empty string stands for the root here, because the public constructor rejects
            // empty input; the caller's comparer is kept.
            return new UnixPath(path.Length == 0 ? this.RootPath : path, this.PathComparer);
        }

        protected override string FormatPath()
        {
            if (this.IsRoot)
            {
                return SeparatorString;
            }

            // A child of the root is handled separately so that the root's "/" is not doubled:
            // "/a" rather than "//a".
            if (!this.Parent.IsRoot)
            {
                // Deeper paths recurse, so "/a/b" is "/a" plus "/" plus "b".
                return this.Parent.ToFormattedString() + SeparatorString + this.Name;
            }

            return SeparatorString + this.Name;
        }

        private const char SeparatorChar = '/';
        private const string SeparatorString = "/";
    }
}
