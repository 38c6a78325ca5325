/*
 * Models backslash-separated paths whose root is a named segment such as "C:". The long-path
 * prefix is stripped before splitting, and a split with an empty root name is rejected. The
 * case-insensitive, normalisation-sensitive comparer is fixed, and paths are cached in their own
 * MemoryCache. Formatting and Length both treat the root as its name followed by a separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem.Internal;

namespace Sync.Common.Entities.FileSystem.Internal
{
    internal sealed class WindowsPath : LocalPath
    {
        /// <summary>
        /// Validation happens in CreateWindowsSplittedPath before the base constructor runs, so an
        /// empty root throws ArgumentException before the Guard below is reached.
        /// </summary>
        public WindowsPath(string path)
            : base(CreateWindowsSplittedPath(path), UnicodePathComparer.NormalizationSensitiveCaseInsensitive)
        {
            Guard.Assert(this.Parent != null || !string.IsNullOrEmpty(this.Name), "Root segment for windows path cannot be empty");
        }

        private WindowsPath(WindowsPath parent, string name)
            : base(parent, name)
        {
        }

        private static readonly MemoryCache WindowsPathsCache = new MemoryCache("Sync.Common.Entities.FileSystem.Paths.Windows");

        /// <summary>
        /// Hides the base Parent with a typed cast, which holds because the only parents are built
        /// by CreatePath from another WindowsPath.
        /// </summary>
        public new WindowsPath Parent
        {
            get { return (WindowsPath)base.Parent; }
        }

        public override int Length
        {
            // For "C:\a" the segments "C:" and "a" sum to 3, and one separator makes 4. A bare
            // root such as "C:" gets 2+1, which matches its trailing "\".
            get { return this.Sum(segment => segment.Length) + (this.IsRoot ? 1 : SegmentCount - 1); }
        }

        protected override MemoryCache PathsCache
        {
            get { return WindowsPathsCache; }
        }

        protected override Path CreatePath(Path parentPath, string name)
        {
            return new WindowsPath((WindowsPath)parentPath, name);
        }

        protected override Path CreatePath(string path)
        {
            // Unlike the Unix factory, an empty string is not mapped to a root, so it reaches the
            // constructor and throws.
            return new WindowsPath(path);
        }

        protected override string FormatPath()
        {
            if (this.IsRoot)
            {
                // The root keeps a trailing separator, "C:\", so the root on its own is never
                // formatted as the bare name.
                return this.Name + SeparatorString;
            }

            if (!this.Parent.IsRoot)
            {
                return this.Parent.ToFormattedString() + SeparatorString + this.Name;
            }

            // A child of the root uses the root's Name rather than its formatted form, which
            // already ends in "\". This gives "C:\a" rather than "C:\\a".
            return this.Parent.Name + SeparatorString + this.Name;
        }

        private static string LongPathNormalize(string path)
        {
            Guard.NotNull(path, "path");
            if (path.StartsWith(LongPathPrefix))
            {
                // Turns "\\?\C:\x" into "C:\x" so that both spellings split into the same
                // segments.
                path = path.Remove(0, LongPathPrefix.Length);
            }

            return path;
        }

        private static SplittedPath CreateWindowsSplittedPath(string path)
        {
            var normalizedPath = LongPathNormalize(path);
            var splitted = CreateSplittedPath(normalizedPath, SeparatorChar);
            // A split with no parent and an empty name would produce a root with no drive or share
            // name, which FormatPath could not render.
            if (splitted.ParentPath == null && string.IsNullOrEmpty(splitted.Name))
            {
                throw new ArgumentException("Root segment for windows path cannot be empty", "path");
            }

            return splitted;
        }

        private const char SeparatorChar = '\\';
        private const string SeparatorString = @"\";
        private const string LongPathPrefix = @"\\?\";
    }
}
