/*
 * Defines FileSpaceRevision, an immutable value pairing a folder path with a non-negative revision
 * and an optional folder filter. The filter is copied into an array when the object is built.
 * Equality and the hash code compare path, revision and filter, using one shared case-insensitive
 * collection comparer for the filter, so equal instances hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Collections;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
	/// <summary>
	/// Represents a revision of a file folder.
	/// </summary>
	public sealed class FileSpaceRevision
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FileSpaceRevision"/> class.
		/// </summary>
		/// <param name="path">The path of the file folder.</param>
		/// <param name="revision">The revision number.</param>
		/// <param name="folderFilter">Optional subset of folders; can be null.</param>
		public FileSpaceRevision(ServerPath path, long revision, IEnumerable<string> folderFilter)
		{
			Guard.NotNull(path, "path");
			Guard.Requires(revision >= 0, "revision");

			Path = path;
			Revision = revision;
			// ToArray takes a snapshot, so later changes to the caller's sequence do not alter
			// this instance or its hash code. A null filter is kept as null.
			this.folderFilter = folderFilter != null ? folderFilter.ToArray() : null;
		}

		/// <summary>
		/// Gets the path of the file folder.
		/// </summary>
		public ServerPath Path { get; private set; }

		/// <summary>
		/// Gets the revision number.
		/// </summary>
		public long Revision { get; private set; }

		/// <summary>
		/// Can be null.
		/// If specified this is a subset of folders which will construct the revision of the higher level folder. Where the higher folder revision
		/// is the sum of the revisions of theese folders. If specified the server will calculate the revision where for the original file space
		/// the folders in this collection are skipped.
		/// 
		/// Also in this case only files directly under the folders are taken into account (1 level only) and not also files in their children folders.
		/// </summary>
		public IEnumerable<string> FolderFilter { get { return folderFilter; } }

		#region Equality members

		public static bool operator ==(FileSpaceRevision left, FileSpaceRevision right)
		{
			// With two arguments, this call resolves to the static object.Equals. That handles
			// null operands and then calls the override.
			return Equals(left, right);
		}

		public static bool operator !=(FileSpaceRevision left, FileSpaceRevision right)
		{
			return !Equals(left, right);
		}

		public override bool Equals( object obj )
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((FileSpaceRevision) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = Path != null ? Path.GetHashCode() : 0;
				hashCode = (hashCode*397) ^ Revision.GetHashCode();
				// The filter is mixed in only when present, so a null filter adds nothing to the
				// hash. It uses the same comparer as Equals to keep hashing consistent with
				// equality.
				if (FolderFilter != null)
					hashCode = (hashCode * 397) ^ FolderFilterComparer.GetHashCode(folderFilter);

				return hashCode;
			}
		}

		private bool Equals( FileSpaceRevision other )
		{
			// Path is compared through object.Equals and the filter through the shared comparer,
			// with the same rules the hash code uses.
			return object.Equals( Path, other.Path ) && Revision == other.Revision && FolderFilterComparer.Equals(folderFilter, other.folderFilter);
		}

		#endregion

		/// <summary>
		/// Because the comparer uses InvariantCultureIgnoreCase, "Docs" and "docs" count as the
		/// same folder in both equality and hashing.
		/// </summary>
		private static readonly CollectionEqualityComparer<string> FolderFilterComparer = new CollectionEqualityComparer<string>(StringComparer.InvariantCultureIgnoreCase);
		private readonly string[] folderFilter;
	}
}
