/*
 * Represents a path as an immutable chain of nodes, each with a name, a parent and a depth; a root
 * has no parent and a SegmentCount of 1. Subclasses supply the comparer, formatting, parsing and a
 * per-type parent cache. Segment names and parent nodes are shared through MemoryCache entries
 * with a one-minute sliding expiration, so paths under one folder reuse the same parent objects.
 * The hash is fixed at construction, while the ancestor array and formatted text are rebuilt
 * whenever their weak references have been collected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

using Sync.Common.Contracts;

namespace Sync.Common.Entities.FileSystem {
	public abstract class Path : IEnumerable<string> {
		protected class SplittedPath {
			public SplittedPath(string parentPath, string name) {
				Guard.NotNull(name, "name");

				ParentPath = parentPath;
				Name = name;
			}

			public string ParentPath {
				get;
				private set;
			}

			public string Name {
				get;
				private set;
			}
		}

		/// <summary>
		/// Shared by all path types, so equal segment names from any path collapse to one string
		/// instance while in use.
		/// </summary>
		private static readonly MemoryCache NamesCache = new MemoryCache("Sync.Common.Entities.FileSystem.Paths.Strings");
		private static readonly CacheItemPolicy NamesCachePolicy = new CacheItemPolicy() { SlidingExpiration = TimeSpan.FromMinutes(1) };
		private static readonly CacheItemPolicy PathsCachePolicy = new CacheItemPolicy() { SlidingExpiration = TimeSpan.FromMinutes(1) };
		private readonly IEqualityComparer<Path> pathComparer;
		private readonly int hashCode;

		private WeakReference segmentsArrayWeakReference;
		private WeakReference formattedPathWeakReference;

		protected Path(SplittedPath splittedPath, IEqualityComparer<Path> pathComparer) {
			Guard.NotNull(splittedPath, "splittedPath");

			this.pathComparer = pathComparer;
			// The parent is looked up by its text in PathsCache and built through
			// CreatePath(string) only on a miss.
			Name = AddOrGetNameFromCache(splittedPath.Name);
			Parent = CreatePathOrGetExisting(splittedPath.ParentPath);
			UpdateSegmentCount();

			// Runs last because it hands this instance to the comparer, which then sees the name,
			// parent and depth already set.
			hashCode = ComputeHashCode();
		}

		protected Path(Path parent, string name) {
			Guard.NotNull(name, "name");
			Guard.NotNull(parent, "parent");

			Name = AddOrGetNameFromCache(name);
			// AddOrGetExisting returns null when it stores the given parent and the earlier entry
			// otherwise, so an equal parent already cached takes the place of the one passed in.
			Parent = (Path) PathsCache.AddOrGetExisting(parent.ToString(), parent, PathsCachePolicy) ?? parent;
			pathComparer = Parent.pathComparer;
			UpdateSegmentCount();

			hashCode = ComputeHashCode();
		}

		protected abstract MemoryCache PathsCache {
			get;
		}

		public bool IsRoot {
			get {
				return Parent == null;
			}
		}

		public string Name {
			get;
			private set;
		}

		public int SegmentCount {
			get;
			private set;
		}

		public Path Parent {
			get;
			private set;
		}

		protected IEqualityComparer<Path> PathComparer {
			get {
				return pathComparer;
			}
		}

		public abstract int Length {
			get;
		}

		public static bool operator==(Path left, Path right) {
			return Equals(left, right);
		}

		public static bool operator!=(Path left, Path right) {
			return !Equals(left, right);
		}

		public Path Append(string relativePath) {
			Guard.NotNull(relativePath, "relativePath");
			return CreatePath(this, relativePath);
		}

		public Path Append(params string[] relativePaths) {
			Guard.NotNull(relativePaths, "relativePaths");

			return Append((IEnumerable<string>) relativePaths);
		}

		public Path Append(IEnumerable<string> relativePaths) {
			Guard.NotNull(relativePaths, "relativePaths");

			var result = this;
			foreach (string relativePath in relativePaths) {
				result = CreatePath(result, relativePath);
			}
			return result;
		}

		public override bool Equals(object obj) {
			return Equals((Path) obj);
		}

		public bool Equals(Path other) {
			return pathComparer.Equals(this, other);
		}

		/// <summary>
		/// Depth 0 is the root segment: for a/b/c, depth 1 gives a/b, and any depth of 3 or more
		/// gives null.
		/// </summary>
		public Path GetAncestorPath(int depth) {
			Guard.Requires(depth >= 0, "depth");

			Path[] pathsArray = GetPathsArray();
			return depth >= pathsArray.Length ? null : pathsArray[depth];
		}

		public IEnumerator<string> GetEnumerator() {
			return GetPathsArray().Select(p => p.Name).GetEnumerator();
		}

		public override int GetHashCode() {
			return hashCode;
		}

		/// <summary>
		/// For a/b/c/d with base a/b, the two base segments are skipped, giving c and d; a base
		/// that is neither this path nor one of its ancestors gives null.
		/// </summary>
		public IEnumerable<string> GetRelativePathSegments(Path basePath) {
			Guard.NotNull(basePath, "basePath");

			if (IsDescendantOrEqual(basePath)) {
				return this.Skip(basePath.SegmentCount);
			} else {
				return null;
			}
		}

		public bool IsDescendant(Path otherPath) {
			Guard.NotNull(otherPath, "otherPath");

			// Needs the same concrete type and fewer segments, then compares with the ancestor at
			// the other path's depth: other a/b (2 segments) is matched against this path's
			// ancestor at index 1.
			return otherPath.GetType() == GetType() && otherPath.SegmentCount < SegmentCount && pathComparer.Equals(otherPath, GetAncestorPath(otherPath.SegmentCount - 1));
		}

		public bool IsDescendantOrEqual(Path otherPath) {
			Guard.NotNull(otherPath, "otherPath");

			return otherPath == this || IsDescendant(otherPath);
		}

		public Path ReplaceLastSegment(string path) {
			Guard.NotNullOrEmpty(path, "path");

			if (SegmentCount <= 0) {
				return this;
			}

			return ReplaceSegment(SegmentCount - 1, path);
		}

		/// <summary>
		/// For a/b/c, index 1 and x, the ancestor a gets x and then c appended, giving a/x/c; index
		/// 0 starts a new root from the text, and an index equal to SegmentCount appends one
		/// segment after the last.
		/// </summary>
		public Path ReplaceSegment(int index, string path) {
			Guard.Requires(index >= 0, "index");
			Guard.NotNullOrEmpty(path, "path");

			if (index == 0) {
				return CreatePath(path).Append(this.Skip(1));
			}

			return GetAncestorPath(index - 1).Append(path).Append(this.Skip(index + 1));
		}

		public string ToFormattedString() {
			return FormatPathInternal();
		}

		public override string ToString() {
			return ToFormattedString();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		protected abstract Path CreatePath(string path);

		protected abstract Path CreatePath(Path parentPath, string name);

		/// <summary>
		/// Trailing separators are removed before splitting at the last one: a/b/c/ gives parent
		/// a/b and name c, while text with no separator gives a null parent, which makes the result
		/// a root.
		/// </summary>
		protected static SplittedPath CreateSplittedPath(string path, char separator) {
			Guard.NotNull(path, "path");

			string normalizedPath = path.TrimEnd(separator);
			int index = normalizedPath.LastIndexOf(separator);

			if (index >= 0) {
				var parentPath = normalizedPath.Substring(0, index);
				var name = normalizedPath.Substring(index + 1);

				return new SplittedPath(parentPath, name);
			}

			return new SplittedPath(null, normalizedPath);
		}

		protected abstract string FormatPath();

		/// <summary>
		/// Reuses the stored hash only when asked with the comparer that produced it.
		/// </summary>
		internal virtual int InternalGetHashCode(PathComparer pathComparer) {
			return pathComparer.Equals(this.pathComparer) ? hashCode : pathComparer.GetHashCode(this);
		}

		private static string AddOrGetNameFromCache(string name) {
			return (string) NamesCache.AddOrGetExisting(name, name, NamesCachePolicy) ?? name;
		}

		private int ComputeHashCode() {
			return pathComparer.GetHashCode(this);
		}

		private void UpdateSegmentCount() {
			if (Parent != null) {
				SegmentCount = Parent.SegmentCount + 1;
			} else {
				SegmentCount = 1;
			}
		}

		private Path CreatePathOrGetExisting(string path) {
			if (path == null) {
				return null;
			}

			// The Get before building avoids constructing a parent that is already cached; if
			// another caller stores one in between, AddOrGetExisting hands back that entry and the
			// new object is dropped.
			Path localPath = (Path) PathsCache.Get(path);
			if (localPath == null) {
				Path result = CreatePath(path);
				return (Path) PathsCache.AddOrGetExisting(path, result, PathsCachePolicy) ?? result;
			}

			return localPath;
		}

		private Path[] GetPathsArray() {
			Path[] pathArray = null;
			if (segmentsArrayWeakReference != null) {
				pathArray = (Path[]) segmentsArrayWeakReference.Target;
			}

			if (pathArray == null) {
				pathArray = GetPathSegmentArray();
				segmentsArrayWeakReference = new WeakReference(pathArray);
			}

			return pathArray;
		}

		/// <summary>
		/// Walks up the parents and fills the array from its end, so for a/b/c index 0 holds a, 1
		/// holds a/b and 2 holds this path.
		/// </summary>
		private Path[] GetPathSegmentArray() {
			var pathArray = new Path[SegmentCount];

			int index = 1;
			Path segmentPath = this;
			do {
				pathArray[SegmentCount - index] = segmentPath;
				index++;
				segmentPath = segmentPath.Parent;
			} while (segmentPath != null);

			return pathArray;
		}

		private string FormatPathInternal() {
			string formattedPath = null;
			if (formattedPathWeakReference != null) {
				formattedPath = (string) formattedPathWeakReference.Target;
			}

			if (formattedPath == null) {
				formattedPath = FormatPath();
				formattedPathWeakReference = new WeakReference(formattedPath);
			}

			return formattedPath;
		}
	}
}
