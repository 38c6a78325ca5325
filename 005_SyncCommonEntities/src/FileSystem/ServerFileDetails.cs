/*
 * Immutable server-side facts about a file: a non-negative comment count and an optional lock. Two
 * instances are equal when they share the exact runtime type, the same count and equal locks, and
 * a null lock hashes as 0.
 */
using System;

using Sync.Common.Contracts;

namespace Sync.Common.Entities.FileSystem {
	public class ServerFileDetails {
		public ServerFileDetails(int commentCount, ServerFileLock fileLock) {
			Guard.Requires(commentCount >= 0, "commentCount");

			CommentCount = commentCount;
			FileLock = fileLock;
		}

		public int CommentCount {
			get;
			private set;
		}

		public ServerFileLock FileLock {
			get;
			private set;
		}

		public static bool operator==(ServerFileDetails left, ServerFileDetails right) {
			return Equals(left, right);
		}

		public static bool operator!=(ServerFileDetails left, ServerFileDetails right) {
			return !Equals(left, right);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) {
				return false;
			}
			if (ReferenceEquals(this, obj)) {
				return true;
			}
			// The exact type match keeps a subclass instance from being equal to a base instance.
			if (obj.GetType() != GetType()) {
				return false;
			}

			return Equals((ServerFileDetails) obj);
		}

		public override int GetHashCode() {
			unchecked {
				return (CommentCount * 397) ^ (FileLock != null ? FileLock.GetHashCode() : 0);
			}
		}

		public override string ToString() {
			return String.Format("CommentCount: {0}, LockInfo: {1}", CommentCount, FileLock);
		}

		/// <summary>
		/// Callers pass a non-null argument; the static Equals call handles a null lock on either
		/// side.
		/// </summary>
		protected bool Equals(ServerFileDetails other) {
			return CommentCount == other.CommentCount && Equals(FileLock, other.FileLock);
		}
	}
}
