/*
 * Chooses the concrete local path type from the running platform and, on Unix or MacOSX platforms,
 * from the disk format the resolver reports for the path. Its hiding members cast the base results
 * so callers keep a LocalPath. It also stores a lazily computed hash for the normalization- and
 * case-insensitive Unicode comparer, so repeated lookups with that comparer skip rehashing.
 */
using System;
using System.Collections.Generic;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem.Internal;

namespace Sync.Common.Entities.FileSystem {
	public abstract class LocalPath : Path {
		protected LocalPath(SplittedPath splittedPath, IEqualityComparer<Path> pathComparer) : base(splittedPath, pathComparer) {
		}

		protected LocalPath(LocalPath parent, string name) : base(parent, name) {
		}

		public new LocalPath Parent {
			get {
				return (LocalPath) base.Parent;
			}
		}

		public static bool TryCreate(string path, out LocalPath localPath) {
			Guard.NotNullOrEmpty(path, "path");

			// The argument check sits outside the try, so a null or empty path is not turned into
			// a false return; any exception from Create, including one from the resolver, gives
			// false and a null path.
			try {
				localPath = Create(path);
				return true;
			} catch (Exception) {
				localPath = null;
				return false;
			}
		}

		public static LocalPath Create(string path) {
			OperatingSystem os = Environment.OSVersion;
			// Unix and MacOSX are both handled as macOS, and any format other than HFS+ or APFS
			// falls back to HFS+, so this overload never yields a UnixPath.
			if (os.Platform == PlatformID.Unix || os.Platform == PlatformID.MacOSX) {
				OsxFileSystemType osxFileSystemType = OsxFileSystemTypeResolver.ResolveByPath(path);
				LocalPathKind pathKind;
				switch (osxFileSystemType) {
					case OsxFileSystemType.HfsPlus:
						pathKind = LocalPathKind.OsxHfsPlus;
						break;
					case OsxFileSystemType.Apfs:
						pathKind = LocalPathKind.OsxApfs;
						break;
					default:
						pathKind = LocalPathKind.OsxHfsPlus;
						break;
				}
				return Create(path, pathKind);
			}

			return Create(path, LocalPathKind.WindowsGeneric);
		}

		public static LocalPath Create(string path, LocalPathKind localPathKind) {
			Guard.NotNullOrEmpty(path, "path");

			switch (localPathKind) {
				case LocalPathKind.WindowsGeneric:
					return new WindowsPath(path);
				case LocalPathKind.UnixGeneric:
					return new UnixPath(path);
				case LocalPathKind.OsxHfsPlus:
					return new OsxHfsPlusPath(path);
				case LocalPathKind.OsxApfs:
					return new OsxApfsPath(path);
				default:
					throw new ArgumentOutOfRangeException("localPathKind", localPathKind, "Unsupported local path kind");
			}
		}

		/// <summary>
		/// A null LocalPath throws NullReferenceException here instead of converting to a null
		/// string.
		/// </summary>
		public static implicit operator string(LocalPath path) {
			return path.ToString();
		}

		/// <summary>
		/// The base result is cast to LocalPath; only the return type changes.
		/// </summary>
		public new LocalPath Append(string relativePath) {
			return (LocalPath) base.Append(relativePath);
		}

		public new LocalPath Append(params string[] relativePaths) {
			return (LocalPath) base.Append(relativePaths);
		}

		public new LocalPath Append(IEnumerable<string> relativePaths) {
			return (LocalPath) base.Append(relativePaths);
		}

		public new LocalPath GetAncestorPath(int depth) {
			return (LocalPath) base.GetAncestorPath(depth);
		}

		public new LocalPath ReplaceLastSegment(string path) {
			return (LocalPath) base.ReplaceLastSegment(path);
		}

		public new LocalPath ReplaceSegment(int index, string path) {
			return (LocalPath) base.ReplaceSegment(index, path);
		}

		internal override int InternalGetHashCode(PathComparer pathComparer) {
			// need to check whether we can cache external hash code
			if (pathComparer is UnicodePathComparer && pathComparer.Equals(UnicodePathComparer.NormalizationInsensitiveCaseInsensitive)) {
				if (externalUnicodeComparerHashCode == null) {
					externalUnicodeComparerHashCode = pathComparer.GetHashCode(this);
				}

				return (int) externalUnicodeComparerHashCode;
			}

			return base.InternalGetHashCode(pathComparer);
		}

		private static readonly OsxFileSystemTypeResolver OsxFileSystemTypeResolver = new OsxFileSystemTypeResolver();
		private int? externalUnicodeComparerHashCode;
	}
}
